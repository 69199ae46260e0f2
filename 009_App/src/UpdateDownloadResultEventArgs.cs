using System;

namespace App
{
    /// <summary>
    /// Why a feed check started no download: nothing newer, a failure (Error), or a final update
    /// that waits for DownloadFinalUpdate (FinalUpdateRss holds its feed item).
    /// </summary>
    public class UpdateDownloadResultEventArgs : EventArgs
    {
        public enum UpdateResultReason
        {
            NoUpdate,
            Failed,
            FinalUpdate,
        }

        public UpdateResultReason Reason { get; set; }

        public Exception Error { get; set; }

        public string FinalUpdateRss { get; set; }
    }
}
