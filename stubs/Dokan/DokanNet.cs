// Stand-in for the Dokan driver library: mount, unmount and timeout calls. There is no driver here: DokanMain
// keeps the mount in memory (Mounted), tells the file system it is mounted, and blocks until DokanUnmount.
using System.Collections.Generic;
using System.Threading;

namespace Dokan
{
    public static class DokanNet
    {
        public const int DOKAN_SUCCESS = 0;
        public const int DOKAN_MOUNT_ERROR = -5;

        private static readonly Dictionary<char, IDokanOperations> mounted = new Dictionary<char, IDokanOperations>();

        /// <summary>The file systems mounted now, by upper-case drive letter; the driver would route a drive's calls to them.</summary>
        public static IDictionary<char, IDokanOperations> Mounted
        {
            get
            {
                lock (mounted)
                {
                    return new Dictionary<char, IDokanOperations>(mounted);
                }
            }
        }

        public static int DokanMain(DokanOptions options, IDokanOperations operations)
        {
            if (options == null || operations == null || string.IsNullOrEmpty(options.MountPoint))
            {
                return DOKAN_MOUNT_ERROR;
            }

            char letter = char.ToUpperInvariant(options.MountPoint[0]);
            lock (mounted)
            {
                if (mounted.ContainsKey(letter))
                {
                    return DOKAN_MOUNT_ERROR;
                }

                mounted.Add(letter, operations);
            }

            operations.Mounting();
            lock (mounted)
            {
                while (mounted.ContainsKey(letter) && mounted[letter] == operations)
                {
                    Monitor.Wait(mounted);
                }
            }

            operations.Unmount(new DokanFileInfo());
            return DOKAN_SUCCESS;
        }

        /// <summary>Returns nonzero when the letter was mounted and is released.</summary>
        public static int DokanUnmount(char driveLetter)
        {
            lock (mounted)
            {
                if (!mounted.Remove(char.ToUpperInvariant(driveLetter)))
                {
                    return 0;
                }

                Monitor.PulseAll(mounted);
                return 1;
            }
        }

        public static bool DokanResetTimeout(uint timeout, DokanFileInfo info)
        {
            if (info == null)
            {
                return false;
            }

            info.Timeout = timeout;
            return true;
        }
    }
}
