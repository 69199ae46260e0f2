// Small replacement for the System.Net.Json library (not served by NuGet): a JSON array of objects.
using System.Collections.Generic;

namespace System.Net.Json
{
    public class JsonArrayCollection : List<JsonObjectCollection>
    {
        public override string ToString()
        {
            return "[" + string.Join(",", this) + "]";
        }
    }
}
