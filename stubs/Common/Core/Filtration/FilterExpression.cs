// Stand-in for the maker's framework: a test over named values (e.g. a registry key's values).
using System;

namespace Common.Core.Filtration
{
    public abstract class FilterExpression
    {
        public abstract bool Evaluate(System.Func<string, object> valueOf);
    }
}
