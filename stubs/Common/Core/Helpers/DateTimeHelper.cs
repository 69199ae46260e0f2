// Stand-in for the maker's framework: date conversions.
using System;

namespace Common.Core.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long ToUnixTimestamp(DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
