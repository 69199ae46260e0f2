/*
 * Presents a MountPointInfo model to the UI. Mount flags, write access and type are read from and
 * written to the model directly. Setters raise property-change notifications and push changes
 * through PresenterHelper.Current.ChangeMountPoint. Turning on write access or mounting can first
 * show a modal ReadWriteAttention dialog, depending on the mount type and a per-user setting from
 * SettingsServiceClient. Names, brushes, images and sizes are derived from MountType, DeviceType,
 * IsMounted and MountState. Most members dereference AssociatedMountPoint, so one must be assigned
 * before they are read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MelreDex.Data;
using MelreDex.Model;
using MelreDex.Windows;
using MelreDex.Mount.Service;
using ActivationClient;
using Common.UI.Commands;
using Common.UI.Presenters;
using Common.WinInterop.Helpers;

namespace PhoneStick.Presenters
{
    /// <summary>
    /// MountPoint presenter class.
    /// </summary>
    public class MountPointPresenter : PropertyChangedClass
    {
        #region Instance variables

        /// <summary>
        /// Both commands are created once in the constructor, and every constructor reaches it
        /// through this().
        /// </summary>
        private readonly ICommand _openInExplorerCommand;
        private readonly ICommand _mountCommand;

        private MountPointInfo _associatedMountPoint;
        private MountPointStates _mountState;
        private DeviceModelType _deviceType;
        private bool isStaticReadOnly;

        /// <summary>
        /// Mount types for which turning on write access may show the attention dialog. The dialog
        /// appears only when the settings service returns false for the current user.
        /// </summary>
        private List<MountPointType> typesWithReadWriteAttention = new List<MountPointType>
                                                                  {
                                                                      MountPointType.Phone,
                                                                      MountPointType.CompactFlash,
                                                                      MountPointType.Sd
                                                                  };

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the MountPointPresenter class.
        /// </summary>
        public MountPointPresenter()
        {
            // Does nothing unless the point is mounted. The target is the drive root, and for
            // Phone a fixed subfolder is appended. For example, drive letter E on an SD mount
            // gives E:\.
            _openInExplorerCommand = new RelayCommand(o =>
                                                           {
                                                               if (IsMounted)
                                                               {
                                                                   ProcessHelper.SafeStartProcess(new System.Diagnostics.Process
                                                                   {
                                                                       StartInfo = new System.Diagnostics.ProcessStartInfo(AssociatedMountPoint.DriveLetter + ":\\" + (MountType != MountPointType.Phone ? "" : StringTable.Get(4013)))
                                                                   });
                                                               }
                                                           });
            // Toggling goes through the IsMounted setter, so its DRM dialog and its
            // ChangeMountPoint call apply here too.
            _mountCommand = new RelayCommand(o => IsMounted = !IsMounted);
        }

        /// <summary>
        /// Initializes a new instance of the MountPointPresenter class.
        /// </summary>
        /// <param name="mountPoint">Associated MountPoint model object.</param>
        public MountPointPresenter(MountPointInfo mountPoint)
            : this()
        {
            // This is a virtual call, so a subclass override of the setter runs here.
            AssociatedMountPoint = mountPoint;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the open in explorer command.
        /// </summary>
        public ICommand OpenInExplorerCommand
        {
            get { return _openInExplorerCommand; }
        }

        /// <summary>
        /// Gets the mount command.
        /// </summary>
        public ICommand MountCommand
        {
            get { return _mountCommand; }
        }
        
        /// <summary>
        /// Gets/Sets the AssociatedMountPoint.
        /// </summary>
        public virtual MountPointInfo AssociatedMountPoint
        {
            get
            {
                return _associatedMountPoint;
            }
            set
            {
                // Notifications are raised only when a different instance is assigned. Several
                // properties are raised because they all read from the model.
                if (_associatedMountPoint != value)
                {
                    _associatedMountPoint = value;
                    OnPropertyChanged(StringTable.Get(3011));
                    OnPropertyChanged(StringTable.Get(3052));
                    OnPropertyChanged(StringTable.Get(3075));
                    OnPropertyChanged(StringTable.Get(3094));
                    OnPropertyChanged(StringTable.Get(3113));
                    OnPropertyChanged(StringTable.Get(3142));
                    OnPropertyChanged(StringTable.Get(3181));
                    OnPropertyChanged(StringTable.Get(3210));
                }
            }
        }

        /// <summary>
        /// Gets the mount name.
        /// </summary>
        public string MountName
        {
            get
            {
                // Any type not listed falls through to the default name.
                switch (MountType)
                {
                    case MountPointType.Dvd: return StringTable.Get(3259);
                    case MountPointType.Sd: return StringTable.Get(3278);
                    case MountPointType.CompactFlash: return StringTable.Get(3287);
                    case MountPointType.Phone: return StringTable.Get(3318);
                    case MountPointType.AutoSync: return StringTable.Get(3343);
                    case MountPointType.Wmdc: return StringTable.Get(3354);
                    default: return StringTable.Get(3365);
                }
            }
        }

        /// <summary>
        /// Gets the mount name foreground color.
        /// </summary>
        public System.Windows.Media.Brush MountNameForeground
        {
            get 
            { 
                if (IsMounted)
                {
                    // FindResource throws if the key is missing. The as cast returns null if the
                    // resource is not a SolidColorBrush.
                    return App.CurrentApp.FindResource(StringTable.Get(3378)) as System.Windows.Media.SolidColorBrush;
                }
                else
                {
                    return App.CurrentApp.FindResource(StringTable.Get(3413)) as System.Windows.Media.SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Gets or sets the MountState.
        /// </summary>
        public MountPointStates MountState
        {
            get
            {
                return _mountState;
            }
            set
            {
                // Equal values raise no notifications.
                if (_mountState != value)
                {
                    _mountState = value;
                    OnPropertyChanged(StringTable.Get(3448));
                    OnPropertyChanged(StringTable.Get(3469));
                    OnPropertyChanged(StringTable.Get(3504));
                }
            }
        }

        /// <summary>
        /// The model is written before any dialog, so the UI already shows the new value while the
        /// dialog is open. If the user cancels or closes the dialog (a null or false result), the
        /// value is reverted and ChangeMountPoint is called with false. An accepted dialog, or the
        /// case where no dialog is needed, calls it with true.
        /// </summary>
        public bool IsReadWrite
        {
            get
            {
                return AssociatedMountPoint.Writable;
            }
            set
            {
                if (AssociatedMountPoint.Writable != value)
                {
                    AssociatedMountPoint.Writable = value;
                    OnPropertyChanged(StringTable.Get(3052));
                    // The dialog is shown only when write access is being turned on for a listed
                    // type, and the per-user setting is false.
                    if (typesWithReadWriteAttention.Contains(this.MountType) && value && !SettingsServiceClient.Current.GetShowReadWriteAttention(System.Environment.UserName))
                    {
                        var changeResult = new ReadWriteAttention(AttentionKind.None) { Owner = MainWindow.Current, ShowInTaskbar = false }.ShowDialog();
                        if (changeResult == null || !changeResult.Value)
                        {
                            AssociatedMountPoint.Writable = !value;
                            OnPropertyChanged(StringTable.Get(3052));
                            PresenterHelper.Current.ChangeMountPoint(this, this.IsMounted, false);
                        }
                        else
                        {
                            PresenterHelper.Current.ChangeMountPoint(this, this.IsMounted, true);
                        }
                    }
                    else
                    {
                        PresenterHelper.Current.ChangeMountPoint(this, this.IsMounted, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the mount type.
        /// </summary>
        public MountPointType MountType
        {
            get
            {
                return AssociatedMountPoint.Type;
            }
            set
            {
                // Writes the type straight into the model. Turning a point into or out of Phone
                // also changes the Explorer path and the read-write dialog check.
                if (AssociatedMountPoint.Type != value)
                {
                    AssociatedMountPoint.Type = value;
                    OnPropertyChanged(StringTable.Get(3094));
                    OnPropertyChanged(StringTable.Get(3531));
                }
            }
        }

        /// <summary>
        /// Gets the device type.
        /// </summary>
        public DeviceModelType DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    OnPropertyChanged(StringTable.Get(3550));
                }
            }
        }
        
        /// <summary>
        /// Gets the mount-type image.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource MountTypeImage
        {
            get
            {
                // The image token comes from the lower-cased enum name of DeviceType. When the
                // name matches both substrings, the second check wins because it runs last.
                var dt = DeviceType.ToString().ToLower().IndexOf(StringTable.Get(3571)) >= 0 ? StringTable.Get(3571) : StringTable.Get(3580);
                if (DeviceType.ToString().ToLower().IndexOf(StringTable.Get(3593)) >= 0) dt = StringTable.Get(3596); 
                switch (MountType)
                {
                    case MountPointType.Dvd:
                        string a0 = StringTable.Get(3611);
                        string a1 = dt;
                        // The image path is built as prefix + device token + an extra part only
                        // when unmounted + a fixed ending. The same pattern is used for each
                        // supported type.
                        string a2 = IsMounted ? string.Empty : StringTable.Get(3694);
                        string a3 = StringTable.Get(3707);
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(a0 + a1 + a2 + a3, UriKind.RelativeOrAbsolute));
                    case MountPointType.CompactFlash:
                        string b0 = StringTable.Get(3716);
                        string b1 = dt;
                        string b2 = IsMounted ? string.Empty : StringTable.Get(3694);
                        string b3 = StringTable.Get(3707);
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(b0 + b1 + b2 + b3, UriKind.RelativeOrAbsolute));
                    case MountPointType.Sd:
                        string c0 = StringTable.Get(3803);
                        string c1 = dt;
                        string c2 = IsMounted ? string.Empty : StringTable.Get(3694);
                        string c3 = StringTable.Get(3707);
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri(c0 + c1 + c2 + c3, UriKind.RelativeOrAbsolute));
                    // Types other than Dvd, CompactFlash and Sd have no image.
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Gets the width of the MountTypeImage.
        /// </summary>
        public double MountTypeImageWidth
        {
            get
            {
                // The width is 17 by default and 23 when the first device substring matches.
                double imageWidth = 17;
                if (DeviceType.ToString().ToLower().IndexOf(StringTable.Get(3571)) >= 0) imageWidth = 23;
                return imageWidth;
            }
        }

        /// <summary>
        /// Gets the height of the MountTypeImage.
        /// </summary>
        public double MountTypeImageHeight
        {
            get
            {
                // The height is 24 by default, 30 for the first substring and 26 for the second.
                // The second check runs last, so a name matching both gives 26.
                double imageHeight = 24;
                if (DeviceType.ToString().ToLower().IndexOf(StringTable.Get(3571)) >= 0) imageHeight = 30;
                if (DeviceType.ToString().ToLower().IndexOf(StringTable.Get(3593)) >= 0) imageHeight = 26;
                return imageHeight;
            }
        }

        /// <summary>
        /// Gets/Sets the IsStaticReadOnly.
        /// </summary>
        public bool IsStaticReadOnly
        {
            get
            {
                return isStaticReadOnly;
            }
            set
            {
                if (isStaticReadOnly != value)
                {
                    isStaticReadOnly = value;
                    OnPropertyChanged(StringTable.Get(3888));
                }
            }
        }

        /// <summary>
        /// Gets the is grid enabled.
        /// </summary>
        public bool IsGridEnabled
        {
            // The grid is enabled only in the Stable state, so it is disabled while mounting or
            // ejecting.
            get { return (MountState == MountPointStates.Stable); }
        }

        /// <summary>
        /// Gets or sets the IsMounted.
        /// </summary>
        public bool IsMounted
        {
            get
            {
                return AssociatedMountPoint.Mounted;
            }
            set
            {
                if (AssociatedMountPoint.Mounted != value)
                {
                    // The DRM dialog's result is ignored. Mounting goes ahead whatever the user
                    // answers.
                    if (ReadWriteAttention.typesWithDRMAttention.Contains(this.MountType) && value && !SettingsServiceClient.Current.GetShowDRMAttention(System.Environment.UserName))
                    {
                        new ReadWriteAttention(AttentionKind.DrmWarning) { Owner = MainWindow.Current, ShowInTaskbar = false }.ShowDialog();
                    }

                    // The model changes only after any dialog has closed.
                    AssociatedMountPoint.Mounted = value;
                    OnPropertyChanged(StringTable.Get(3075));
                    OnPropertyChanged(StringTable.Get(3181));
                    OnPropertyChanged(StringTable.Get(3113));
                    OnPropertyChanged(StringTable.Get(3142));
                    OnPropertyChanged(StringTable.Get(3210));
                       
                    // The second argument is always true here, whichever value was set.
                    PresenterHelper.Current.ChangeMountPoint(this, true, true);
                }
            }
        }

        /// <summary>
        /// Gets the mount state as text.
        /// </summary>
        public string MountStateText
        {
            get
            {
                if (IsMounted)
                    return StringTable.Get(3921);
                else
                    return StringTable.Get(3932);
            }
        }

        /// <summary>
        /// Gets the mount state as text foreground color.
        /// </summary>
        public System.Windows.Media.Brush MountStateTextForeground
        {
            get
            {
                if (IsMounted)
                {
                    // When unmounted, the text uses the same resource key that MountNameForeground
                    // uses when mounted.
                    return App.CurrentApp.FindResource(StringTable.Get(3943)) as System.Windows.Media.SolidColorBrush;
                }
                else
                {
                    return App.CurrentApp.FindResource(StringTable.Get(3378)) as System.Windows.Media.SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Gets the application state as text.
        /// </summary>
        public string ActivityStateText
        {
            get 
            {
                // Only the Ejecting and Mounting states produce text. Every other state gives an
                // empty string.
                if (MountState == MountPointStates.Ejecting)
                {
                    return StringTable.Get(3974);
                }
                else if (MountState == MountPointStates.Mounting)
                {
                    return StringTable.Get(3991);
                }

                return string.Empty;
            }
        }

        #endregion
    }
}
