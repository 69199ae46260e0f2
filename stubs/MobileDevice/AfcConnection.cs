// Stand-in for Apple's mobile-device library: an AFC (Apple File Conduit) connection to one of a device's file
// systems, over the matching folder of the device's folder (see MobileDeviceLibrary.cs). Paths use '/' from the
// root of the service; file information comes as AFC's key/value dictionaries with times in nanoseconds since 1970.
using System;
using System.Collections.Generic;
using System.IO;

namespace MobileDevice
{
    public sealed class AfcConnection
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly string root;

        internal AfcConnection(string root)
        {
            this.root = Path.GetFullPath(root);
        }

        public bool IsOpen
        {
            get { return Directory.Exists(this.root); }
        }

        private string ToLocal(string path)
        {
            return Path.Combine(this.root, (path ?? "").Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        /// <summary>FSTotalBytes, FSFreeBytes and FSBlockSize of the device's storage.</summary>
        public Dictionary<string, string> GetDeviceInfo()
        {
            if (!this.IsOpen)
            {
                return null;
            }

            var drive = new DriveInfo(this.root);
            return new Dictionary<string, string>
            {
                { "FSTotalBytes", drive.TotalSize.ToString() },
                { "FSFreeBytes", drive.AvailableFreeSpace.ToString() },
                { "FSBlockSize", "4096" },
            };
        }

        /// <summary>st_ifmt (S_IFDIR or S_IFREG), st_size, st_blocks, st_nlink, st_mtime and st_birthtime of a path,
        /// or null when nothing is there.</summary>
        public Dictionary<string, string> GetFileInfo(string path)
        {
            string local = this.ToLocal(path);
            FileSystemInfo entry;
            long size;
            if (File.Exists(local))
            {
                entry = new FileInfo(local);
                size = ((FileInfo)entry).Length;
            }
            else if (Directory.Exists(local))
            {
                entry = new DirectoryInfo(local);
                size = 0;
            }
            else
            {
                return null;
            }

            return new Dictionary<string, string>
            {
                { "st_ifmt", entry is FileInfo ? "S_IFREG" : "S_IFDIR" },
                { "st_size", size.ToString() },
                { "st_blocks", ((size + 511) / 512).ToString() },
                { "st_nlink", "1" },
                { "st_mtime", ToNanoseconds(entry.LastWriteTimeUtc).ToString() },
                { "st_birthtime", ToNanoseconds(entry.CreationTimeUtc).ToString() },
            };
        }

        /// <summary>The names in a folder, or null when it is not a folder.</summary>
        public List<string> ReadDirectory(string path)
        {
            string local = this.ToLocal(path);
            if (!Directory.Exists(local))
            {
                return null;
            }

            var names = new List<string>();
            foreach (string entry in Directory.GetFileSystemEntries(local))
            {
                names.Add(Path.GetFileName(entry));
            }

            return names;
        }

        public bool MakeDirectory(string path)
        {
            return Try(() => Directory.CreateDirectory(this.ToLocal(path)));
        }

        /// <summary>Removes a file or an empty folder.</summary>
        public bool RemovePath(string path)
        {
            string local = this.ToLocal(path);
            return Try(() =>
            {
                if (Directory.Exists(local))
                {
                    Directory.Delete(local, false);
                }
                else
                {
                    File.Delete(local);
                }
            }) && !File.Exists(local) && !Directory.Exists(local);
        }

        /// <summary>Renames a file or folder; an existing file at the target is replaced.</summary>
        public bool RenamePath(string from, string to)
        {
            string source = this.ToLocal(from);
            string target = this.ToLocal(to);
            return Try(() =>
            {
                if (Directory.Exists(source))
                {
                    Directory.Move(source, target);
                }
                else
                {
                    if (File.Exists(target))
                    {
                        File.Delete(target);
                    }

                    File.Move(source, target);
                }
            });
        }

        public bool SetModTime(string path, ulong nanoseconds)
        {
            string local = this.ToLocal(path);
            DateTime time = Epoch.AddTicks((long)(nanoseconds / 100));
            return Try(() =>
            {
                if (Directory.Exists(local))
                {
                    Directory.SetLastWriteTimeUtc(local, time);
                }
                else
                {
                    File.SetLastWriteTimeUtc(local, time);
                }
            });
        }

        /// <summary>Opens a file; null when it cannot be opened in that mode.</summary>
        public AfcFile FileOpen(string path, FileMode mode, FileAccess access)
        {
            try
            {
                return new AfcFile(new FileStream(this.ToLocal(path), mode, access, FileShare.ReadWrite | FileShare.Delete));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ulong ToNanoseconds(DateTime time)
        {
            return (ulong)(time.ToUniversalTime() - Epoch).Ticks * 100;
        }

        private static bool Try(System.Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
