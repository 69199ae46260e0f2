// Small replacement for the System.Net.Json library (not served by NuGet): a named string value.
using System.Text;

namespace System.Net.Json
{
    public class JsonStringValue
    {
        public JsonStringValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }

        public override string ToString()
        {
            return Quote(Name) + ":" + (Value == null ? "null" : Quote(Value));
        }

        internal static string Quote(string text)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in text)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
