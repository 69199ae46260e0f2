namespace App.ITunesSupport
{
    // The statistics that ITrackProvider.GetStatistics returns; nothing in the tree reads a member of it.
    internal class c2edec9264cd4f1787c5d1a43ce5290fa
    {
    }
}
