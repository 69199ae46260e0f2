namespace App
{
    /// <summary>
    /// The stored App mount point, with the application it shows.
    /// </summary>
    public class ApplicationMountPointEntry : MountPointEntry
    {
        public string BundleId { get; set; }
    }
}
