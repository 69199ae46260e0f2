using ActivationClient;
using Common.UI.Presenters;

namespace PhoneStickTrayAgent.Presenters
{
    /// <summary>
    /// One entry of the tray menu. As it is, it is the device's header entry; the mount point,
    /// separator and placeholder entries derive from it. AssociatedDevice ties an entry to its
    /// device block, so removing by UDID clears the whole block.
    /// </summary>
    public class DeviceContextMenuItemPresenter : PropertyChangedClass
    {
        private DeviceInfo _associatedDevice;
        private string _header;
        private DriveFlags _state;

        public DeviceInfo AssociatedDevice
        {
            get { return _associatedDevice; }
            set { _associatedDevice = value; }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public DriveFlags State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Throws if AssociatedDevice is not set; callers check it first.
        /// </summary>
        public string UDID
        {
            get { return AssociatedDevice.Udid; }
        }
    }
}
