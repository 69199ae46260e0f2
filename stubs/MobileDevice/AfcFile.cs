// Stand-in for Apple's mobile-device library: one file opened through an AFC connection.
using System;
using System.IO;

namespace MobileDevice
{
    public sealed class AfcFile
    {
        private readonly FileStream stream;

        internal AfcFile(FileStream stream)
        {
            this.stream = stream;
        }

        public bool CanRead
        {
            get { return this.stream.CanRead; }
        }

        public bool CanWrite
        {
            get { return this.stream.CanWrite; }
        }

        public long Length
        {
            get { return this.stream.Length; }
        }

        /// <summary>Reads up to count bytes from the offset; fewer at the end of the file. Null on failure.</summary>
        public byte[] Read(long offset, uint count)
        {
            try
            {
                lock (this.stream)
                {
                    this.stream.Seek(offset, SeekOrigin.Begin);
                    byte[] buffer = new byte[Math.Min(count, Math.Max(0L, this.stream.Length - offset))];
                    int read = 0;
                    int n;
                    while (read < buffer.Length && (n = this.stream.Read(buffer, read, buffer.Length - read)) > 0)
                    {
                        read += n;
                    }

                    Array.Resize(ref buffer, read);
                    return buffer;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool Write(byte[] data, long offset, uint count)
        {
            return this.Do(() =>
            {
                this.stream.Seek(offset, SeekOrigin.Begin);
                this.stream.Write(data, 0, (int)count);
            });
        }

        public bool Seek(long offset, SeekOrigin origin)
        {
            return this.Do(() => this.stream.Seek(offset, origin));
        }

        public bool SetSize(long length)
        {
            return this.Do(() => this.stream.SetLength(length));
        }

        public bool Flush()
        {
            return this.Do(() => this.stream.Flush(true));
        }

        public void Close()
        {
            this.stream.Dispose();
        }

        private bool Do(System.Action action)
        {
            try
            {
                lock (this.stream)
                {
                    action();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
