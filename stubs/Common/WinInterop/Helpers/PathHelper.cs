// Stand-in for the maker's framework: file name checks.
using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// True for a non-empty name without characters that Windows forbids in file names.
        /// </summary>
        public static bool IsPathValid(string path)
        {
            return !string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && path.IndexOfAny(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }) < 0;
        }
    }
}
