using System.Windows.Media;
using MelreDex.Data;
using ActivationClient;
using NativeInterop;

namespace PhoneStickTrayAgent.Presenters
{
    using System;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using MelreDex.Model;
    using Common.UI.Commands;

    /// <summary>
    /// Context-menu entry for one mount point of a connected phone. Most properties read through
    /// AssociatedMountPoint, so it must be set before the menu binds to them or they throw on null.
    /// </summary>
    public class MountPointContextMenuItemPresenter : DeviceContextMenuItemPresenter
    {
        private MountPointInfo _associatedMountPoint;

        private ICommand _openInExplorerCommand = null;

        public MountPointContextMenuItemPresenter()
        {
            // The command ignores its parameter and reads AssociatedMountPoint when it runs, not
            // when it is created, so it always opens the mount point assigned at that moment.
            this._openInExplorerCommand = new RelayCommand((o) =>
            {
                var explorerProc = new System.Diagnostics.Process()
                                       {
                                           StartInfo =
                                               new System.Diagnostics.ProcessStartInfo(this.AssociatedMountPoint.DriveLetter + ResourceStrings.Get(4465))
                                       };
                // The process is started through the shared helper instead of Process.Start
                // directly, so start failures are handled in one place rather than in each menu
                // command.
                Common.WinInterop.Helpers.ProcessHelper.SafeStartProcess(explorerProc);
            });
        }

        public MountPointInfo AssociatedMountPoint
        {
            get
            {
                return _associatedMountPoint;
            }
            set
            {
                // Reference comparison: assigning the same MountPoint again raises no
                // notifications, but a different instance with equal data still does.
                if (this._associatedMountPoint != value)
                {
                    this._associatedMountPoint = value;
                    // Several bound properties read through the mount point, so each one that
                    // depends on it is notified here. A new derived property must be added to this
                    // list or the menu will show stale values.
                    this.OnPropertyChanged(ResourceStrings.Get(3566));
                    this.OnPropertyChanged(ResourceStrings.Get(3607));
                    this.OnPropertyChanged(ResourceStrings.Get(3630));
                    this.OnPropertyChanged(ResourceStrings.Get(3649));
                }
            }
        }

        public ICommand OpenInExplorerCommand
        {
            get
            {
                return this._openInExplorerCommand;
            }
        }

        /// <summary>
        /// Maps a phone model to the base name of its small icon. Models that share artwork share a
        /// case. Unknown models fall back to the same name as Default, so this never returns null.
        /// </summary>
        private static string Find16pxIcon(DeviceModelType modelType)
        {
            switch (modelType)
            {
                case DeviceModelType.Default:
                    {
                        return ResourceStrings.Get(3160);
                    }

                case DeviceModelType.SonyExperiaZ:
                    {
                        return ResourceStrings.Get(3185);
                    }

                case DeviceModelType.HTCDesire:
                case DeviceModelType.HTC8x:
                case DeviceModelType.SonyXperiaC:
                    {
                        return ResourceStrings.Get(3194);
                    }

                case DeviceModelType.SamsungGS3:
                case DeviceModelType.LGOptimus:
                case DeviceModelType.LGOptimusL90:
                    {
                        return ResourceStrings.Get(3215);
                    }

                case DeviceModelType.HTCDesireX:
                    {
                        return ResourceStrings.Get(3236);
                    }

                case DeviceModelType.LGNexus4:
                    {
                        return ResourceStrings.Get(3263);
                    }

                case DeviceModelType.LGG2:
                    {
                        return ResourceStrings.Get(3290);
                    }

                case DeviceModelType.SamsungGS4:
                case DeviceModelType.LGOptimusL70:
                    {
                        return ResourceStrings.Get(3305);
                    }

                // These models have no artwork of their own and use the same name as Default.
                case DeviceModelType.EricssonLiveView:
                case DeviceModelType.MotoMilestonePro:
                    {
                        return ResourceStrings.Get(3160);
                    }

                case DeviceModelType.LGOptimusL90New:
                case DeviceModelType.HTCDesireSoyes:
                    {
                        return ResourceStrings.Get(3322);
                    }

                case DeviceModelType.HTCOneS:
                    {
                        return ResourceStrings.Get(3347);
                    }

                case DeviceModelType.LGOptimusF6:
                    {
                        return ResourceStrings.Get(3372);
                    }

                case DeviceModelType.SonyXperiaM4:
                    {
                        return ResourceStrings.Get(3397);
                    }

                case DeviceModelType.LGNexus5:
                    {
                        return ResourceStrings.Get(3408);
                    }

                case DeviceModelType.SamsungGS3New:
                case DeviceModelType.HTCOneXMobile:
                    {
                        return ResourceStrings.Get(3419);
                    }

                case DeviceModelType.HTCOneSV:
                    {
                        return ResourceStrings.Get(3440);
                    }

                case DeviceModelType.OtterBoxOak:
                    {
                        return ResourceStrings.Get(3461);
                    }

                case DeviceModelType.HTCOneMobile:
                case DeviceModelType.HTCOneMobileNew:
                    {
                        return ResourceStrings.Get(3482);
                    }

                case DeviceModelType.LGOptimusModernNew:
                    {
                        return ResourceStrings.Get(3501);
                    }

                case DeviceModelType.LGOptimusModern:
                    {
                        return ResourceStrings.Get(3524);
                    }

                case DeviceModelType.SamsungGS3MobileWebNew:
                    {
                        return ResourceStrings.Get(3547);
                    }

                // New enum values land here until they get a case of their own.
                default:
                    {
                        return ResourceStrings.Get(3160);
                    }
            }
        }

        public DeviceModelType DeviceType 
        { 
            get
            {
                return this._deviceType;
            }
            set
            {
                // Notifies only when the model actually changes, so repeated assignments from
                // device polling do not rebuild the bound image.
                if (this._deviceType != value)
                {
                    this._deviceType = value;
                    this.OnPropertyChanged(ResourceStrings.Get(3668));
                }
            }
        }

        /// <summary>
        /// Reads and writes straight through to the mount point. It throws if AssociatedMountPoint
        /// is null.
        /// </summary>
        public MountPointType MountType
        {
            get
            {
                return this.AssociatedMountPoint.Type;
            }
            set
            {
                if (this.AssociatedMountPoint.Type != value)
                {
                    this.AssociatedMountPoint.Type = value;
                    // Changing the type changes both the label and the image, so both are
                    // notified.
                    this.OnPropertyChanged(ResourceStrings.Get(3649));
                    this.OnPropertyChanged(ResourceStrings.Get(3689));
                }
            }
        }

        private DeviceModelType _deviceType;

        /// <summary>
        /// Builds a new BitmapImage on every read; nothing is cached. The icon URI is a fixed
        /// prefix, the lower-cased model icon name, and a suffix for the area type. The
        /// lower-casing makes the URI match however the model table spells the name.
        /// </summary>
        public ImageSource MountTypeImage
        {
            get
            {
                string phoneIcon = Find16pxIcon(this.DeviceType);
                switch (this.MountType)
                {
                    case MountPointType.Manufacturer:
                        {
                            return new BitmapImage(new Uri(ResourceStrings.Get(3708) + phoneIcon.ToLower() + ResourceStrings.Get(3787), UriKind.RelativeOrAbsolute));
                        }

                    case MountPointType.RetailSolutions:
                        {
                            return new BitmapImage(new Uri(ResourceStrings.Get(3708) + phoneIcon.ToLower() + ResourceStrings.Get(3810), UriKind.RelativeOrAbsolute));
                        }

                    case MountPointType.Backup:
                        {
                            return new BitmapImage(new Uri(ResourceStrings.Get(3708) + phoneIcon.ToLower() + ResourceStrings.Get(3837), UriKind.RelativeOrAbsolute));
                        }

                    // App-related areas ignore the phone model. They use one of two fixed icons,
                    // chosen by whether the helper reports the device as iOS 7. This requires
                    // AssociatedDevice to be set.
                    case MountPointType.Applications:
                        return
                            new BitmapImage(
                                new Uri(
                                    TrayPresenterHelper.Current.GetIsIos7(this.UDID) ? ResourceStrings.Get(3862) : ResourceStrings.Get(3943),
                                    UriKind.RelativeOrAbsolute));

                    case MountPointType.ApplicationsData:
                        return
                            new BitmapImage(
                                new Uri(
                                    TrayPresenterHelper.Current.GetIsIos7(this.UDID) ? ResourceStrings.Get(4022) : ResourceStrings.Get(4111),
                                    UriKind.RelativeOrAbsolute));

                    case MountPointType.DeviceData:
                        return
                            new BitmapImage(
                                new Uri(
                                    TrayPresenterHelper.Current.GetIsIos7(this.UDID) ? ResourceStrings.Get(4192) : ResourceStrings.Get(4281),
                                    UriKind.RelativeOrAbsolute));

                    // Device and any other type have no image, and the binding receives null.
                    default:
                        {
                            return null;
                        }
                }
            }
        }

        /// <summary>
        /// Label for the area. Mountable areas get a fixed suffix appended while they are mounted,
        /// so the text changes when IsMounted changes.
        /// </summary>
        public string MountName
        {
            get
            {
                switch (this.MountType)
                {
                    case MountPointType.Manufacturer:
                        {
                            string mountString = ResourceStrings.Get(4368);
                            return mountString + (this.IsMounted ? ResourceStrings.Get(2775) : string.Empty);
                        }

                    case MountPointType.Backup:
                        {
                            string mountString = ResourceStrings.Get(4387);
                            return mountString + (this.IsMounted ? ResourceStrings.Get(2775) : string.Empty);
                        }

                    case MountPointType.RetailSolutions:
                        {
                            string mountString = ResourceStrings.Get(4396);
                            return mountString + (this.IsMounted ? ResourceStrings.Get(2775) : string.Empty);
                        }

                    // The Device entry is never given the mounted suffix.
                    case MountPointType.Device:
                        {
                            return ResourceStrings.Get(4427);
                        }

                    case MountPointType.Applications:
                        {
                            string mountString = ResourceStrings.Get(125);
                            return mountString + (this.IsMounted ? ResourceStrings.Get(2775) : string.Empty);
                        }

                    case MountPointType.ApplicationsData:
                        {
                            string mountString = ResourceStrings.Get(147);
                            return mountString + (this.IsMounted ? ResourceStrings.Get(2775) : string.Empty);
                        }

                    case MountPointType.DeviceData:
                        {
                            string mountString = ResourceStrings.Get(4452);
                            return mountString + (this.IsMounted ? ResourceStrings.Get(2775) : string.Empty);
                        }

                    // Types without a label of their own share one generic fallback text.
                    default:
                        {
                            return ResourceStrings.Get(2255);
                        }
                }
            }
        }

        /// <summary>
        /// Setting this mounts or unmounts the area through the mount point. Nothing happens when
        /// the value is unchanged.
        /// </summary>
        public bool IsMounted
        {
            get
            {
                return this.AssociatedMountPoint.Mounted;
            }
            set
            {
                if (this.AssociatedMountPoint.Mounted != value)
                {
                    // The warning appears only when mounting, only for area types in the attention
                    // list, and only for users the service still shows it to. Unmounting never shows it.
                    if (MelreDex.Windows.ReadWriteAttention.typesWithDRMAttention.Contains(this.MountType) && value && !MelreDex.Mount.Service.SettingsServiceClient.Current.GetShowDRMAttention(System.Environment.UserName))
                    {
                        var rw = new MelreDex.Windows.ReadWriteAttention(AttentionKind.DrmWarning);
                        // ShowDialog blocks until the warning is closed, so the mount only happens
                        // after the user has seen it. Its result is not checked, so closing the
                        // dialog does not cancel the mount.
                        rw.ShowDialog();
                    }

                    // The state is changed before the notifications, so handlers that re-read
                    // MountName or IsMounted see the new value.
                    this.AssociatedMountPoint.Mounted = value;
                    this.OnPropertyChanged(ResourceStrings.Get(3630));
                    this.OnPropertyChanged(ResourceStrings.Get(3689));
                }
            }
        }
    }
}
