namespace App
{
    /// <summary>
    /// Where the updater reads the update feed and where it puts the downloaded package.
    /// </summary>
    public interface IUpdateLocation
    {
        string FeedAddress { get; }

        string TempDirectory { get; }

        string UpdatePackageFilename { get; }
    }
}
