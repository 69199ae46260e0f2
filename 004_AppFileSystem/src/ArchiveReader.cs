using System;
using System.Collections.Generic;
using System.IO;
using MobileDevice;

namespace App.FileSystem
{
    /// <summary>
    /// One of the device's file systems, reached through an AFC connection. Paths use '/'.
    /// </summary>
    public class ArchiveReader
    {
        private readonly AfcConnection connection;

        public ArchiveReader(AfcConnection connection)
        {
            this.connection = connection;
        }

        public static bool IsFile(Dictionary<string, string> info)
        {
            string type;
            return info != null && info.TryGetValue("st_ifmt", out type) && type == "S_IFREG";
        }

        public static bool IsDirectory(Dictionary<string, string> info)
        {
            string type;
            return info != null && info.TryGetValue("st_ifmt", out type) && type == "S_IFDIR";
        }

        public static ulong GetFileSize(Dictionary<string, string> info)
        {
            string size;
            ulong value;
            return info != null && info.TryGetValue("st_size", out size) && ulong.TryParse(size, out value) ? value : 0;
        }

        /// <summary>The file system's sizes (FSTotalBytes, FSFreeBytes, FSBlockSize).</summary>
        public Dictionary<string, string> GetRawFileSystemInfo()
        {
            return this.connection.GetDeviceInfo();
        }

        /// <summary>A path's information, or null when nothing is there.</summary>
        public Dictionary<string, string> GetRawFileSystemInfo(string path)
        {
            return this.connection.GetFileInfo(path);
        }

        public List<string> GetFilesInDirectory(string path)
        {
            return this.connection.ReadDirectory(path);
        }

        public bool DirectoryExists(string path)
        {
            return IsDirectory(this.GetRawFileSystemInfo(path));
        }

        public bool CreateDirectory(string path)
        {
            return this.connection.MakeDirectory(path);
        }

        public bool DeleteFile(string path)
        {
            return this.connection.RemovePath(path);
        }

        public bool DeleteDirectory(string path)
        {
            return this.connection.RemovePath(path);
        }

        public bool RenameFile(string path, string newPath)
        {
            return this.connection.RenamePath(path, newPath);
        }

        public void SetLastWriteTime(string path, DateTime time)
        {
            this.connection.SetModTime(path, AfcConnection.ToNanoseconds(time));
        }

        /// <summary>
        /// Opens a file for the access asked; an open that asks for neither reading nor writing
        /// reads, and a create always writes. Null when the file cannot be opened.
        /// </summary>
        public ArchiveStream OpenFile(string path, FileAccess access, FileShare share, FileMode mode)
        {
            bool write = (access & FileAccess.Write) != 0 || (mode != FileMode.Open && mode != FileMode.Append);
            bool read = (access & FileAccess.Read) != 0 || !write;
            AfcFile file = this.connection.FileOpen(path, mode == FileMode.Append ? FileMode.Open : mode, read ? (write ? FileAccess.ReadWrite : FileAccess.Read) : FileAccess.Write);
            return file != null ? new ArchiveStream(file) : null;
        }

        public void CloseFile(ArchiveStream stream)
        {
            stream.Close();
        }
    }
}
