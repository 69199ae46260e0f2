using MelreDex.Model;
using ActivationClient;
using System.Windows.Interop;
using NativeInterop;

namespace PhoneStickTrayAgent.Presenters
{
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Menu entry for one installed app. It adds an app name and icon on top of the mount-point
    /// entry.
    /// </summary>
    internal sealed class AppMountPointContextMenuItemPresenter : MountPointContextMenuItemPresenter
    {
        private ApplicationInfo _associatedApp = null;
        public AppMountPointContextMenuItemPresenter() 
        {
        }

        public ApplicationInfo AssociatedApp 
        { 
            get
            {
                return this._associatedApp;
            }
            set
            {
                // Reference comparison. Both app-derived properties are notified because both read
                // from AssociatedApp.
                if (this._associatedApp != value)
                {
                    this._associatedApp = value;
                    this._applicationIcon = null;
                    this.OnPropertyChanged(ResourceStrings.Get(4470));
                    this.OnPropertyChanged(ResourceStrings.Get(4497));
                }
            }
        }

        public string ApplicationName
        {
            get
            {
                // Throws if AssociatedApp has not been set.
                return AssociatedApp.Name;
            }
        }

        private BitmapSource _applicationIcon;
        /// <summary>
        /// The icon is decoded on first read and then cached until a different AssociatedApp is
        /// assigned.
        /// </summary>
        public BitmapSource ApplicationIcon
        {
            get
            {
                if (_applicationIcon != null)
                {
                    return _applicationIcon;
                }
                else
                {
                    // The stream is left open because the default BitmapImage cache option may
                    // keep reading it after EndInit.
                    var ms = new System.IO.MemoryStream(
                        TrayPresenterHelper.Current.ApplicationIcon(this.AssociatedApp.Udid, this.AssociatedApp.BundleId));
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = ms;
                    bi.EndInit();
                    _applicationIcon = bi;
                    return bi;
                }
            }
        }
    }
}
