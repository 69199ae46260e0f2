// Small replacement for the System.Net.Json library (not served by NuGet): a JSON object.
using System.Collections.Generic;

namespace System.Net.Json
{
    public class JsonObjectCollection : List<JsonStringValue>
    {
        public override string ToString()
        {
            return "{" + string.Join(",", this) + "}";
        }
    }
}
