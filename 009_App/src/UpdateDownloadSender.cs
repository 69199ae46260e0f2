namespace App
{
    /// <summary>
    /// The updater that raised an update event, with the feed address it read.
    /// </summary>
    public class UpdateDownloadSender
    {
        public UpdateDownloadSender(UpdateManager manager, string feedAddress)
        {
            Manager = manager;
            FeedAddress = feedAddress;
        }

        public UpdateManager Manager { get; private set; }

        public string FeedAddress { get; private set; }
    }
}
