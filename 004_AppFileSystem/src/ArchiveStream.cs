using System.IO;
using MobileDevice;

namespace App.FileSystem
{
    /// <summary>
    /// A file opened on the device.
    /// </summary>
    public class ArchiveStream
    {
        private const long BlockSize = 4096;
        private readonly AfcFile file;

        public ArchiveStream(AfcFile file)
        {
            this.file = file;
        }

        public bool IsOpenForRead
        {
            get { return this.file.CanRead; }
        }

        public bool IsOpenForWrite
        {
            get { return this.file.CanWrite; }
        }

        public bool Seek(long offset, SeekOrigin origin)
        {
            return this.file.Seek(offset, origin);
        }

        /// <summary>Reads up to count bytes at the offset; fewer at the end of the file.</summary>
        public bool ReadFile(long offset, uint count, out byte[] data)
        {
            data = this.file.Read(offset, count);
            return data != null;
        }

        public bool WriteFile(byte[] data, long offset, uint count)
        {
            return this.file.Write(data, offset, count);
        }

        public bool FlushFileBuffers()
        {
            return this.file.Flush();
        }

        public bool SetEndOfFile(ulong length)
        {
            return this.file.SetSize((long)length);
        }

        /// <summary>The bytes the file takes on the device: its length in whole blocks.</summary>
        public long GetFileDiskUsage()
        {
            return (this.file.Length + BlockSize - 1) / BlockSize * BlockSize;
        }

        public void Close()
        {
            this.file.Close();
        }
    }
}
