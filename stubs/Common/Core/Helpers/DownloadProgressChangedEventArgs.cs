// Stand-in for the maker's framework: progress of an InternetHelper download, in bytes.
using System;

namespace Common.Core.Helpers
{
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long DownloadedSize { get; set; }

        public long TotalSize { get; set; }
    }
}
