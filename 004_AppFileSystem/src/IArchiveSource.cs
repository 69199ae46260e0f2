using System.Collections.Generic;

namespace App.FileSystem
{
    /// <summary>
    /// The device a drive shows: its file systems by mount path, and its media roots by name
    /// (ArchiveEntry.Value is the mount path of the root).
    /// </summary>
    public interface IArchiveSource
    {
        ArchiveReader GetFileSystem(string mountPath);

        Dictionary<string, ArchiveEntry> GetDeviceProperties();
    }
}
