// Stand-in for the maker's framework: gives the saver of a named settings file. A relative name is
// kept in the machine-wide application data folder, under PhoneStick.
using System.IO;
using Common.WinInterop.ManagedProgram;
using Common.WinInterop.Serialization;

namespace Common.WinInterop.Helpers
{
    public static class SettingsLoader
    {
        public static XmlFileSettingsSaver GetSaver(string fileName)
        {
            if (!Path.IsPathRooted(fileName))
                fileName = Path.Combine(DirectoryHelper.RootPath, fileName);
            return new XmlFileSettingsSaver(fileName);
        }
    }
}
