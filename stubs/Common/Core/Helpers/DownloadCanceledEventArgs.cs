// Stand-in for the maker's framework: an InternetHelper download was canceled.
using System;

namespace Common.Core.Helpers
{
    public class DownloadCanceledEventArgs : EventArgs
    {
    }
}
