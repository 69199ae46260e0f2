// Stand-in for the maker's framework (Common.WinInterop.Helpers): copies a stream into a file.
using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class StreamHelper
    {
        /// <summary>Writes the rest of the stream to the file in blocks of bufferSize bytes; an existing file is
        /// replaced only when overwrite is true.</summary>
        public static void SaveStreamToFile(Stream source, string fileName, int bufferSize, bool overwrite)
        {
            using (var target = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            {
                source.CopyTo(target, bufferSize);
            }
        }
    }
}
