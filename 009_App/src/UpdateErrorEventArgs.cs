using System;

namespace App
{
    public class UpdateErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The exception that ended the download; after Abort it is an OperationCanceledException.
        /// </summary>
        public Exception Error { get; set; }
    }
}
