/*
 * Holds the bindable state of one device for a WPF view: its name and the editing of it,
 * connection flags, storage sizes, and a status, icon and visual state that are worked out from
 * those. The setters that notify do so only when the value actually changes, and the setters of
 * inputs also announce the computed properties that read them. Commands built in the constructor
 * pass device actions, keyed by the device's UDID, to PresenterHelper.Current. Mount-point changes
 * come up from the MountPointCollectionPresenter and are raised again as this presenter's
 * MountPointChanged, while also refreshing Status and StatusText.
 */
using System;
using MelreDex.Data;
using ActivationClient;
using System.Windows.Input;
using Common.UI.Presenters;
using System.Windows.Media.Imaging;
using Common.UI.Commands;
using Common.WinInterop.Helpers;

namespace PhoneStick.Presenters
{
    /// <summary>
    /// Helper presenter for each device
    /// </summary>	
    public sealed class DevicePresenter : PropertyChangedClass
    {
        /// <summary>
        /// Occurs when the mount points are changed
        /// </summary>
        public event Action<MountPointInfo> MountPointChanged;

        /// <summary>
        /// Raises the <see cref="MountPointChanged">MountPointChanged</see> event
        /// </summary>
        /// <param name="mountPoint">The mount point that has been changed</param>
        public void RaiseMountPointChanged(MountPointInfo mountPoint)
        {
            // Checks for subscribers first, because invoking an event with no handlers would throw
            // a NullReferenceException.
            if (MountPointChanged != null)
                MountPointChanged(mountPoint);
        }

        DeviceInfo _associatedDevice;
        public DeviceInfo AssociatedDevice
        {
            get { return _associatedDevice; }
            set
            {
                // Assigning the same value again returns early, so bindings are not refreshed for
                // nothing.
                if (_associatedDevice == value) return;
                _associatedDevice = value;
                OnPropertyChanged("AssociatedDevice");
            }
        }

        /// <summary>
        /// Gets the device udid
        /// </summary>
        public string UDID { get { return AssociatedDevice.Udid; } }

        #region Commands

        ICommand _renameDeviceCommand;
        public ICommand RenameDeviceCommand { get { return _renameDeviceCommand; } }

        ICommand _applyDeviceNameCommand;
        public ICommand ApplyDeviceNameCommand { get { return _applyDeviceNameCommand; } }

        ICommand _cancelDeviceNameCommand;
        public ICommand CancelDeviceNameCommand { get { return _cancelDeviceNameCommand; } }

        ICommand _deleteDeviceCommand;
        public ICommand DeleteDeviceCommand { get { return _deleteDeviceCommand; } }

        ICommand _wakeupCommand;
        public ICommand WakeupCommand { get { return _wakeupCommand; } }

        ICommand _controlWifiCommand;
        public ICommand ControlWifiCommand { get { return _controlWifiCommand; } }

        #endregion

        MountPointCollectionPresenter _mountPoints;
        public MountPointCollectionPresenter MountPoints
        {
            get { return _mountPoints; }
            set
            {
                if (_mountPoints == value) return;
                _mountPoints = value;
                OnPropertyChanged("MountPoints");
                // Hooking the new collection's event passes mount-point changes on to this
                // presenter's own MountPointChanged listeners.
                _mountPoints.MountPointChanged += RaiseMountPointChanged;
            }
        }

        string _deviceName = string.Empty;
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                if (_deviceName == value) return;
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// This is a scratch copy used while editing. DeviceName changes only when the edit is
        /// applied, so cancelling leaves the shown name intact.
        /// </summary>
        string _editableDeviceName;
        public string EditableDeviceName
        {
            get { return _editableDeviceName; }
            set
            {
                if (_editableDeviceName == value) return;
                _editableDeviceName = value;
                OnPropertyChanged("EditableDeviceName");
            }
        }

        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    // The disconnected text depends on CanWakeup and IsWifiSupported, which is why
                    // CanWakeup's setter also announces StatusText.
                    case DeviceStatus.NotConnected:
                        if (CanWakeup && IsWifiSupported)
                            return "Plugin the USB cable or power on the wifi";
                        return "Plugin the USB cable";

                    case DeviceStatus.ConnectedMounted:
                        return "Mounted";
                    case DeviceStatus.ConnectedNotMounted:
                        return "Not mounted";
                }
                // This is the fallback for any DeviceStatus value that has no case above.
                return string.Empty;
            }
        }

        public string WiFiControllerText
        {
            get { return IsWifiEnabled ? "Disable Wi-Fi" : "Enable Wi-Fi"; }
        }

        private DeviceModelType _deviceType;
        public DeviceModelType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (_deviceType == value) return;
                _deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        public DeviceStatus Status
        {
            get
            {
                // A disconnected device reports NotConnected whatever its mount points say.
                if (!IsConnected)
                    return DeviceStatus.NotConnected;
                bool mounted = false;
                // The mount points are ORed together, so one mounted point is enough. For example,
                // with two points where only the second is mounted, the result is
                // ConnectedMounted. An empty collection leaves mounted false, which gives
                // ConnectedNotMounted.
                foreach (var mp in MountPoints.MountCollection) mounted |= mp.IsMounted;
                if (mounted)
                    return DeviceStatus.ConnectedMounted;
                return DeviceStatus.ConnectedNotMounted;
            }
        }

        public BitmapSource IconFile
        {
            get
            {
                // The folder is the lowercased device string, e.g. a type whose string is "Phone"
                // loads the resource Image/Devices/phone/deviceicon_small.png. A new bitmap is
                // created on every read.
                string file = string.Format("pack://application:,,,/Image/Devices/{0}/deviceicon_small.png", DeviceType.ToDeviceString().ToLower());
                return new BitmapImage(new Uri(file));
            }
        }

        /// <summary>
        /// The stored state is only used while the device is disconnected.
        /// </summary>
        DeviceVisualState _visualState;
        public DeviceVisualState VisualState
        {
            get
            {
                if (IsConnected) return DeviceVisualState.Connected;
                // Being connected always wins. Otherwise a stored non-default state is returned,
                // and if the stored state is still default(DeviceVisualState), Disconnected is
                // returned instead.
                return (_visualState != default(DeviceVisualState)) ? _visualState : DeviceVisualState.Disconnected;
            }

            set
            {
                if (_visualState == value) return;
                _visualState = value;
                OnPropertyChanged("VisualState");
            }
        }


        bool _isEditing;
        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                if (_isEditing == value) return;
                _isEditing = value;
                OnPropertyChanged("IsEditing");
            }
        }

        bool _isWiFiConnected;
        /// <summary>
        /// This is computed from the two connection flags rather than stored, so changing a flag
        /// has to announce IsConnected as well.
        /// </summary>
        public bool IsConnected { get { return _isWiFiConnected || _isUSBConnected; } }
        public bool IsWiFiConnected
        {
            get { return false; }
            set
            {
                _isWiFiConnected = false;
            }
        }

        bool _isUSBConnected;
        public bool IsUSBConnected
        {
            get { return _isUSBConnected; }
            set
            {
                if (_isUSBConnected == value) return;
                // IsConnected, Status, StatusText, VisualState and CanExecuteWakeup all read this
                // flag but store nothing. Without the notifications below, bindings to them would
                // keep showing the old connection state.
                _isUSBConnected = value;
                OnPropertyChanged("IsUSBConnected");
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusText");
                OnPropertyChanged("VisualState");
                OnPropertyChanged("CanExecuteWakeup");
            }
        }

        public bool CanExecuteWakeup
        {
            get
            {
                return false;
            }
        }

        bool _canWakeup;
        public bool CanWakeup
        {
            get { return _canWakeup; }
            set
            {
                if (_canWakeup == value) return;
                // StatusText reads CanWakeup when the device is disconnected, so it is announced
                // here alongside CanExecuteWakeup.
                _canWakeup = value;
                OnPropertyChanged("CanWakeup");
                OnPropertyChanged("CanExecuteWakeup");
                OnPropertyChanged("StatusText");
            }
        }

        bool _isWifiSupported;
        public bool IsWifiSupported
        {
            get { return false; }
            set
            {
                _isWifiSupported = false;
            }
        }

        bool _isWifiEnabled;
        public bool IsWifiEnabled
        {
            get
            {
                return false;
            }
            set
            {
                _isWifiEnabled = false;
            }
        }

        ulong _capacity;
        public ulong Capacity
        {
            get { return _capacity; }
            set
            {
                if (_capacity == value) return;
                _capacity = value;
                OnPropertyChanged("Capacity");
            }
        }

        ulong _freeSpace;
        public ulong FreeSpace
        {
            get { return _freeSpace; }
            set
            {
                if (_freeSpace == value) return;
                _freeSpace = value;
                OnPropertyChanged("FreeSpace");
            }
        }

        ulong _usbStickSize;
        public ulong UsbStickSize
        {
            get { return _usbStickSize; }
            set
            {
                if (_usbStickSize == value) return;
                _usbStickSize = value;
                OnPropertyChanged("UsbStickSize");
            }
        }

        /// <summary>
        /// Commits the edited name when it is non-empty and passes PathHelper.IsPathValid, then
        /// leaves edit mode and asks PresenterHelper to rename the device.
        /// </summary>
        private void ApplyDeviceName(object o) //apply rename
        {
            // A name that is empty or fails validation is dropped without any message, and
            // DeviceName keeps its previous value.
            if (EditableDeviceName != string.Empty && PathHelper.IsPathValid(EditableDeviceName))
            {
                DeviceName = EditableDeviceName;
            }
            IsEditing = false;
            // This runs even when the edit was rejected, in which case it sends the unchanged
            // DeviceName.
            PresenterHelper.Current.RenameDevice(UDID, DeviceName);
        }

        public DevicePresenter()
        {
            // Copies the current name into the editable field before entering edit mode, so
            // editing starts from the name as shown.
            _renameDeviceCommand = new RelayCommand(o => { EditableDeviceName = DeviceName; IsEditing = true; });
            _applyDeviceNameCommand = new RelayCommand(ApplyDeviceName);
            // Cancel only leaves edit mode. The discarded text stays in EditableDeviceName until
            // the next rename overwrites it.
            _cancelDeviceNameCommand = new RelayCommand(o => { IsEditing = false; });
            // These commands read UDID only when they execute. AssociatedDevice must be set by
            // then, because UDID dereferences it and would throw if it were null.
            _deleteDeviceCommand = new RelayCommand(o => { PresenterHelper.Current.DeleteDevice(UDID); });
            _wakeupCommand = new RelayCommand(o => { PresenterHelper.Current.WakeupDevice(UDID); });
            _controlWifiCommand = new RelayCommand(o => { PresenterHelper.Current.EnableWiFi(UDID); });

            // Assigning through the property rather than the field is what hooks
            // RaiseMountPointChanged to the collection's event.
            MountPoints = new MountPointCollectionPresenter();
            // Status and StatusText are computed from the mount points, so any mount-point change
            // has to refresh them.
            MountPoints.MountPointChanged += (o) =>
            {
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusText");
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor, so commands and MountPoints are set up here too.
        /// </summary>
        public DevicePresenter(DeviceInfo device)
            : this()
        {
            // This runs after this(), so the commands and MountPoints already exist when the
            // device is attached, and the assignment raises the AssociatedDevice notification.
            AssociatedDevice = device;
        }
    }
}
