/*
 * Keeps an observable list of device context-menu item presenters and raises the parameterless
 * DeviceStatusChanged event whenever that list changes. The event's add and remove accessors
 * update the delegate field without locks. The wakeup item presenter exposes a command that asks
 * the current USB device manager to wake the device by its UDID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Common.Core;
using Common.Core.Collections;
using MelreDex;
using MelreDex.Mount.Service;
using Common.UI.Commands;
using NativeInterop;
using Action = Common.Core.Action;


namespace PhoneStickTrayAgent.Presenters
{
    public sealed class ContextMenuItemColletionPresenter
    {
        public ContextMenuItemColletionPresenter()
        {
            // Subscribing in the constructor means every change to the list, from the first add
            // onward, raises DeviceStatusChanged.
            ContextMenuItemColletion.CollectionChanged += ContextMenuItemColletion_CollectionChanged;
        }

        readonly ObservableList<DeviceContextMenuItemPresenter> contextMenuItemColletion = new ObservableList<DeviceContextMenuItemPresenter>();

        public ObservableList<DeviceContextMenuItemPresenter> ContextMenuItemColletion { get { return contextMenuItemColletion; } }

        void ContextMenuItemColletion_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaiseDeviceStatusChanged();
        }

        #region event DeviceStatus Changed

        Action deviceStatusChanged;

        public event Action DeviceStatusChanged
        {
            add
            {
                Action old;
                Action cur = deviceStatusChanged;
                // Combines the handler with a snapshot and stores the result only if the field
                // still holds that snapshot; if another thread changed it meanwhile,
                // CompareExchange returns the newer value and the loop retries, so no concurrent
                // subscription is lost.
                do
                {
                    old = cur;
                    var @new = (Action)Delegate.Combine(old, value);
                    cur = System.Threading.Interlocked.CompareExchange(ref deviceStatusChanged, @new, old);
                }
                while (cur != old);
            }
            remove
            {
                Action old;
                Action cur = deviceStatusChanged;
                do
                {
                    old = cur;
                    var @new = (Action)Delegate.Remove(old, value);
                    cur = System.Threading.Interlocked.CompareExchange(ref deviceStatusChanged, @new, old);
                }
                while (cur != old);
            }
        }
        public void RaiseDeviceStatusChanged()
        {
            // Copying the field first keeps a concurrent unsubscribe that empties the field
            // between the check and the call from causing a NullReferenceException.
            var copy = deviceStatusChanged;
            if (copy != null)
                copy();
        }

        #endregion // event DeviceStatus Changed

    }

    public sealed class SeparatorContextMenuItemPresenter : DeviceContextMenuItemPresenter
    {
        public SeparatorContextMenuItemPresenter()
            : base()
        { 
        }
    }

    public sealed class NoDeviceMenuItemPresenter : DeviceContextMenuItemPresenter
    {
        public NoDeviceMenuItemPresenter()
            : base()
        {
        }
    }

    public sealed class WakeupItemPresenter: DeviceContextMenuItemPresenter
    {
        public WakeupItemPresenter()
        { 
            // The lambda reads UDID when the command runs, not when the presenter is built, and
            // ignores the command parameter.
            _wakeupCommand = new RelayCommand(o => ServiceUsbDeviceManager.Current.WakeupDevice(UDID));
        }

        readonly ICommand _wakeupCommand;
        public ICommand WakeupCommand { get { return _wakeupCommand; } }
        
    }
}
