// Stand-in for the maker's framework: resolves a program file name to its full path beside the running program.
using System;
using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class PathResolver
    {
        public static string GetFullPath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
    }
}
