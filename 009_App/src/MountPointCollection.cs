namespace App
{
    public class MountPointCollection
    {
        /// <summary>
        /// Nothing here creates the list, so Entries may be null.
        /// </summary>
        public MountPointEntryList Entries { get; set; }
    }
}
