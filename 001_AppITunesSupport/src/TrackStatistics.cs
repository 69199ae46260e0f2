namespace App.ITunesSupport
{
    // The statistics that ITrackProvider.GetStatistics returns; nothing in the tree reads a member of it.
    internal class TrackStatistics
    {
    }
}
