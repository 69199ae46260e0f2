using System.Xml.Serialization;
using Common.Core.Serialization;

namespace App
{
    /// <summary>
    /// The service's device model, kept through the framework's settings saver. Load(null) returns
    /// the instance loaded or saved last; Save(null) writes through the saver given last.
    /// </summary>
    [XmlRoot(ElementName = "PSModel")]
    public class PersistedState
    {
        private static PersistedState instance;
        private static SettingsSaverBase settingsSaver;

        public DeviceStateData Data { get; set; }

        public static PersistedState Load(SettingsSaverBase saver)
        {
            if (saver != null && (saver != settingsSaver || instance == null))
            {
                settingsSaver = saver;
                instance = saver.LoadSettings(typeof(PersistedState), null) as PersistedState;
            }

            return instance;
        }

        public bool Save(SettingsSaverBase saver)
        {
            if (saver == null)
            {
                saver = settingsSaver;
            }

            instance = this;
            if (saver != null)
            {
                settingsSaver = saver;
                return saver.SaveSettings(this, null);
            }

            return false;
        }
    }
}
