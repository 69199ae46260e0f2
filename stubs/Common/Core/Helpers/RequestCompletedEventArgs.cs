// Stand-in for the maker's framework: the outcome of an InternetHelper request.
using System;
using System.IO;

namespace Common.Core.Helpers
{
    public class RequestCompletedEventArgs : EventArgs
    {
        public bool Successful { get; set; }

        public Exception Error { get; set; }

        public Stream Data { get; set; }
    }
}
