using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// A named List&lt;MountPointEntry&gt; with no members of its own.
    /// </summary>
    public class MountPointEntryList : List<MountPointEntry>
    {
    }
}
