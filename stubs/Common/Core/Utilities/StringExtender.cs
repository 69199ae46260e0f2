// Stand-in for the maker's framework: string comparisons the product calls as extensions.
namespace Common.Core.Utilities
{
    public static class StringExtender
    {
        /// <summary>
        /// True when the string is null or empty, or equals the other string.
        /// </summary>
        public static bool EqualsOrNullOrEmpty(this string value, string other)
        {
            return string.IsNullOrEmpty(value) || value == other;
        }
    }
}
