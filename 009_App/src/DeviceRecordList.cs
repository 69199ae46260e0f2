using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// A named List&lt;DeviceRecord&gt; with no members of its own.
    /// </summary>
    public class DeviceRecordList : List<DeviceRecord>
    {
    }
}
