// Stand-in for the maker's framework: true when the value named ValueKey, as text, equals EtalonValue.
using System;

namespace Common.Core.Filtration
{
    public class EqualsAsStringFilterExpression : FilterExpression
    {
        public string EtalonValue { get; set; }
        public StringComparison ComparisonType { get; set; }
        public string ValueKey { get; set; }

        public override bool Evaluate(System.Func<string, object> valueOf)
        {
            return string.Equals(Convert.ToString(valueOf(ValueKey)), EtalonValue, ComparisonType);
        }
    }
}
