// Stand-in for the maker's framework: a list of values looked up by name.
using System.Collections.Generic;

namespace Common.Core.Collections
{
    public class NamedGenericList<T> : List<NamedGenericValue<T>>
    {
        /// <summary>The value stored under the name, or the type's default when there is none.</summary>
        public T ValueByName(string name)
        {
            var entry = Find(e => e.Name == name);
            return entry != null ? entry.Flag : default(T);
        }

        public NamedGenericValue<T> FindOrCreateByName(string name)
        {
            var entry = Find(e => e.Name == name);
            if (entry == null)
            {
                entry = new NamedGenericValue<T> { Name = name };
                Add(entry);
            }
            return entry;
        }
    }
}
