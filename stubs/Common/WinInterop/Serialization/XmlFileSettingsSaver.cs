// Stand-in for the maker's framework: keeps a settings object as an XML file (XmlSerializer).
using System;
using System.IO;
using System.Xml.Serialization;
using Common.Core.Serialization;

namespace Common.WinInterop.Serialization
{
    public class XmlFileSettingsSaver : SettingsSaverBase
    {
        public XmlFileSettingsSaver(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public override object LoadSettings(Type settingsType, object context)
        {
            try
            {
                if (!File.Exists(FileName))
                    return null;
                using (var stream = File.OpenRead(FileName))
                    return new XmlSerializer(settingsType).Deserialize(stream);
            }
            catch
            {
                return null;
            }
        }

        public override bool SaveSettings(object settings, object context)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
                var temporary = FileName + ".tmp";
                using (var stream = File.Create(temporary))
                    new XmlSerializer(settings.GetType()).Serialize(stream, settings);
                if (File.Exists(FileName))
                    File.Delete(FileName);
                File.Move(temporary, FileName);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
