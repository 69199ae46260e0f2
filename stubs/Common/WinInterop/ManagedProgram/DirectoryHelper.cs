// Stand-in for the maker's framework: the program's data folders, kept in the machine-wide
// application data folder under PhoneStick (beside the settings files).
using System;
using System.IO;

namespace Common.WinInterop.ManagedProgram
{
    public static class DirectoryHelper
    {
        public static string RootPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PhoneStick"); }
        }

        /// <summary>The named data folder ("" is the root), created when asked; null when it does not exist or cannot be made.</summary>
        public static DirectoryInfo GetDirectory(string name, bool create)
        {
            try
            {
                var directory = new DirectoryInfo(Path.Combine(RootPath, name ?? string.Empty));
                if (!directory.Exists && create)
                {
                    directory.Create();
                    // Exists is read once and kept, so it is read again after the folder is made.
                    directory.Refresh();
                }
                return directory.Exists ? directory : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>A new, empty folder under Cache, named after the caller's tag; returns its path.</summary>
        public static string CreateCacheDirectory(string tag)
        {
            var directory = GetDirectory(Path.Combine("Cache", tag + "_" + Guid.NewGuid().ToString("N")), true);
            return directory != null ? directory.FullName : null;
        }
    }
}
