namespace App.FileSystem
{
    /// <summary>
    /// One device property: a media root's mount path.
    /// </summary>
    public class ArchiveEntry
    {
        public ArchiveEntry(string value)
        {
            this.Value = value;
        }

        public string Value { get; private set; }
    }
}
