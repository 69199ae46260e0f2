// Stand-in for the Dokan driver library: one entry of a listing or a file's information.
using System;
using System.IO;

namespace Dokan
{
    public class FileInformation
    {
        public string FileName { get; set; }

        public FileAttributes Attributes { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastAccessTime { get; set; }

        public DateTime LastWriteTime { get; set; }

        public long Length { get; set; }
    }
}
