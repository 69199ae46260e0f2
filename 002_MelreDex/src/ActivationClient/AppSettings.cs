namespace ActivationClient
{
    using System;
    using System.Xml.Serialization;
    using Common.Core.Collections;
    using Common.Core.Serialization;

    [XmlRoot(ElementName = "PSSettings")]
    public class AppSettings
    {
        private static AppSettings instance;
        private static SettingsSaverBase settingsSaver;

        private bool showWelcomeScreen = true;
        private ulong transferredBytes;
        private NamedGenericList<int> programRunNumbers = new NamedGenericList<int>();
        private bool showAutoPlay;
        private bool showTrayApp;
        private string distributor = string.Empty;
        private NamedGenericList<int> mountTutorialProgress =
            new NamedGenericList<int>();

        private NamedGenericList<bool> mountTutorialTracksShown =
            new NamedGenericList<bool>();

        private NamedGenericList<bool> mountTutorialBooksShown =
            new NamedGenericList<bool>();

        private NamedGenericList<bool> mountTutorialUsbShown =
            new NamedGenericList<bool>();

        private NamedGenericList<bool> readWriteAttentionShown =
            new NamedGenericList<bool>();

        private NamedGenericList<bool> drmAttentionShown =
            new NamedGenericList<bool>();

        private NamedGenericList<bool> wiFiMessageShown =
            new NamedGenericList<bool>();

        private bool enableExtendedLogs;
        private DateTime? lastUpdateCheck;
        private Version programVersion;
        private string lastActivationNumber;

        /// <summary>
        /// An explicit static constructor makes the static fields initialize lazily on first use of
        /// the type, not at an arbitrary earlier time.
        /// </summary>
        static AppSettings()
        {
        }

        [XmlElement("TransferredBytesCount")]
        public ulong TransferredBytes
        {
            get
            {
                return this.transferredBytes;
            }
            // The count only grows. A smaller value, including one from an older or reset file, is
            // ignored. For example, with 5000 stored, setting 3000 keeps 5000 and setting 8000
            // stores 8000.
            set
            {
                if (value >= this.transferredBytes)
                {
                    this.transferredBytes = value;
                }
            }
        }

        [XmlElement("ShowAutoPlay")]
        public bool ShowAutoPlay
        {
            get
            {
                return this.showAutoPlay;
            }
            set
            {
                this.showAutoPlay = value;
            }
        }

        [XmlElement("ShowTrayApp")]
        public bool ShowTrayApp
        {
            get
            {
                return this.showTrayApp;
            }
            set
            {
                this.showTrayApp = value;
            }
        }

        [XmlElement("ShowWelcomeScreen")]
        public bool ShowWelcomeScreen
        {
            get
            {
                return this.showWelcomeScreen;
            }
            set
            {
                this.showWelcomeScreen = value;
            }
        }

        /// <summary>
        /// XmlArray is used for list-valued settings so that each list is written as one container
        /// element holding its entries.
        /// </summary>
        [XmlArray("ProgramRunNumber")]
        public NamedGenericList<int> ProgramRunNumbers
        {
            get
            {
                return this.programRunNumbers;
            }
            set
            {
                this.programRunNumbers = value;
            }
        }

        [XmlElement("EnableExtendedLogs")]
        public bool EnableExtendedLogs
        {
            get
            {
                return this.enableExtendedLogs;
            }
            set
            {
                this.enableExtendedLogs = value;
            }
        }

        [XmlElement("Distributor")]
        public string Distributor
        {
            get
            {
                return this.distributor;
            }
            set
            {
                this.distributor = value;
            }
        }

        [XmlArray("ShowMountTutorialProgress")]
        public NamedGenericList<int> MountTutorialProgress
        {
            get
            {
                return this.mountTutorialProgress;
            }
            set
            {
                this.mountTutorialProgress = value;
            }
        }

        [XmlArray("IsShownMountTutorialTracks")]
        public NamedGenericList<bool> MountTutorialTracksShown
        {
            get
            {
                return this.mountTutorialTracksShown;
            }
            set
            {
                this.mountTutorialTracksShown = value;
            }
        }

        [XmlArray("IsShownMountTutorialBooks")]
        public NamedGenericList<bool> MountTutorialBooksShown
        {
            get
            {
                return this.mountTutorialBooksShown;
            }
            set
            {
                this.mountTutorialBooksShown = value;
            }
        }

        [XmlArray("IsShownMountTutorialUSB")]
        public NamedGenericList<bool> MountTutorialUsbShown
        {
            get
            {
                return this.mountTutorialUsbShown;
            }
            set
            {
                this.mountTutorialUsbShown = value;
            }
        }

        [XmlArray("ShowReadWriteAttention")]
        public NamedGenericList<bool> ReadWriteAttentionShown
        {
            get
            {
                return this.readWriteAttentionShown;
            }
            set
            {
                this.readWriteAttentionShown = value;
            }
        }

        [XmlArray("ShowDRMAttention")]
        public NamedGenericList<bool> DrmAttentionShown
        {
            get
            {
                return this.drmAttentionShown;
            }
            set
            {
                this.drmAttentionShown = value;
            }
        }

        [XmlArray("ShowWiFiMessage")]
        public NamedGenericList<bool> WiFiMessageShown
        {
            get
            {
                return this.wiFiMessageShown;
            }
            set
            {
                this.wiFiMessageShown = value;
            }
        }

        [XmlIgnore]
        public DateTime? LastUpdateCheck
        {
            get
            {
                return this.lastUpdateCheck;
            }
            set
            {
                this.lastUpdateCheck = value;
            }
        }

        [XmlElement("LastUpdateCheckTime")]
        public string LastUpdateCheckTimeText
        {
            get
            {
                var time = this.lastUpdateCheck;
                // A null value returns null, and XmlSerializer then omits the element.
                if (time != null)
                {
                    return time.Value.ToString("yyyy'/'MM'/'dd HH':'mm");
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    this.lastUpdateCheck = null;
                }
                else
                {
                    DateTime time;
                    // Reading uses TryParse with the current culture, not the exact write format.
                    // Text that cannot be parsed clears the value instead of failing the whole
                    // load.
                    if (DateTime.TryParse(value, out time))
                    {
                        this.lastUpdateCheck = time;
                    }
                    else
                    {
                        this.lastUpdateCheck = null;
                    }
                }
            }
        }

        [XmlIgnore]
        public Version ProgramVersionValue
        {
            get
            {
                return this.programVersion;
            }
            set
            {
                this.programVersion = value;
            }
        }

        [XmlElement("ProgramVersion")]
        public string ProgramVersionText
        {
            get
            {
                var version = this.programVersion;
                if (version != null)
                {
                    return version.ToString();
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    this.programVersion = null;
                }
                else
                {
                    // Malformed text, for example "abc" or "1", makes the Version constructor
                    // throw. Any exception clears the version so the rest of the file still loads.
                    try
                    {
                        this.programVersion = new Version(value);
                    }
                    catch
                    {
                        this.programVersion = null;
                    }
                }
            }
        }

        [XmlElement("LastActivationNumber")]
        public string LastActivationNumber
        {
            get
            {
                return this.lastActivationNumber;
            }
            set
            {
                this.lastActivationNumber = value;
            }
        }

        /// <summary>
        /// Returns the shared settings instance and reloads it only when a different saver is
        /// passed or nothing has been loaded yet. A null argument falls back to the saver set last.
        /// If no saver is known at all, the cached instance is returned unchanged, which may be
        /// null. A failed or mistyped load leaves the instance null, because the "as" cast yields
        /// null.
        /// </summary>
        public static AppSettings Load(SettingsSaverBase saver = null)
        {
            if (saver == null)
            {
                saver = AppSettings.settingsSaver;
            }

            if (saver != null)
            {
                // Reference comparison: passing the same saver again returns the cached object
                // without reading storage, so changes on disk are not picked up until another
                // saver is supplied.
                if (saver !=
                    AppSettings.settingsSaver
                    || AppSettings.instance == null)
                {
                    // The saver is recorded before loading, so later calls without an argument use
                    // it even if this load returns null.
                    AppSettings.settingsSaver =
                        saver;
                    AppSettings.instance =
                        saver.LoadSettings(
                            typeof(AppSettings),
                            null) as AppSettings;
                }
            }

            return AppSettings.instance;
        }

        public static SettingsSaverBase SettingsSaver
        {
            get
            {
                return AppSettings.settingsSaver;
            }
            set
            {
                AppSettings.settingsSaver = value;
            }
        }

        /// <summary>
        /// Makes this object the shared instance even when no saver is available, so a later Load
        /// without a saver returns it. Returns false only when neither the argument nor the stored
        /// saver exists; otherwise returns the saver's own result.
        /// </summary>
        public bool Save(
            SettingsSaverBase saver = null)
        {
            if (saver == null)
            {
                saver = AppSettings.settingsSaver;
            }

            // Assigned before the saver check, so in-memory state is replaced even when nothing is
            // written.
            AppSettings.instance = this;
            if (saver != null)
            {
                AppSettings.settingsSaver =
                    saver;
                return saver.SaveSettings(this, null);
            }

            return false;
        }
    }
}
