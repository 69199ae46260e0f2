using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ActivationClient;
using PhoneStickTrayAgent.Presenters;

namespace PhoneStickTrayAgent.Views
{
    /// <summary>
    /// The notification-area icon and its menu. The menu is rebuilt from the presenter list each
    /// time the list changes; a click on a mount point entry mounts or unmounts it.
    /// </summary>
    public sealed class TrayIcon : IDisposable
    {
        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        private readonly ContextMenu menu = new ContextMenu { Placement = PlacementMode.MousePoint };
        private readonly TrayPresenterHelper helper;

        public TrayIcon(TrayPresenterHelper helper)
        {
            this.helper = helper;
            // Subscribed before the first Rebuild and never unsubscribed, not even by Dispose.
            helper.ContextMenuItemColletionPresenter.DeviceStatusChanged += Rebuild;
            Rebuild();

            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            notifyIcon.Text = ComponentNames.TrayAgentName;
            // A release of any mouse button opens the menu.
            notifyIcon.MouseUp += (s, e) => menu.IsOpen = true;
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// Runs on the UI thread: the presenters change the list only through App.CurrentApp's
        /// dispatcher.
        /// </summary>
        private void Rebuild()
        {
            var items = helper.ContextMenuItemColletionPresenter.ContextMenuItemColletion;
            // Every change discards all items and their bindings and creates them again from the
            // list.
            menu.Items.Clear();
            for (int i = 0; i < items.Count; i++)
                menu.Items.Add(CreateItem(items[i]));
        }

        private object CreateItem(DeviceContextMenuItemPresenter presenter)
        {
            if (presenter is SeparatorContextMenuItemPresenter)
                return new Separator();

            if (presenter is NoDeviceMenuItemPresenter)
                return new MenuItem { Header = "No device connected", IsEnabled = false };

            var item = new MenuItem { DataContext = presenter };
            var mountPoint = presenter as MountPointContextMenuItemPresenter;
            if (mountPoint == null)
            {
                // The device's header entry.
                item.IsEnabled = false;
                // The binding resolves against the presenter set as DataContext.
                item.SetBinding(HeaderedItemsControl.HeaderProperty, "Header");
                return item;
            }

            var app = presenter as AppMountPointContextMenuItemPresenter;
            item.SetBinding(HeaderedItemsControl.HeaderProperty, app != null ? "ApplicationName" : "MountName");
            // OneWay: the check mark follows IsMounted, and the menu item never writes it back.
            item.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsMounted") { Mode = BindingMode.OneWay });
            var icon = new Image();
            icon.SetBinding(Image.SourceProperty, app != null ? "ApplicationIcon" : "MountTypeImage");
            item.Icon = icon;
            item.Click += (s, e) =>
            {
                // IsMounted is flipped first, so ChangeMountPoint receives the state that is
                // wanted, not the current one.
                mountPoint.IsMounted = !mountPoint.IsMounted;
                helper.ChangeMountPoint(mountPoint);
            };
            return item;
        }

        public void Dispose()
        {
            // Removes the icon from the notification area; the DeviceStatusChanged subscription
            // stays.
            notifyIcon.Dispose();
        }
    }
}
