// Stand-in for the maker's framework: one named value of a NamedGenericList.
using System.Xml.Serialization;

namespace Common.Core.Collections
{
    public class NamedGenericValue<T>
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public T Flag { get; set; }
    }
}
