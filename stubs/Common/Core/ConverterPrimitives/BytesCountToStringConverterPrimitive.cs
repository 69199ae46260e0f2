// Stand-in for the maker's byte-count formatter: a byte count as text in the largest fitting unit.
using System.Globalization;

namespace Common.Core.ConverterPrimitives
{
	public static class BytesCountToStringConverterPrimitive
	{
		/// <summary>
		/// With shortenIfNeed the count is shown in the largest unit it reaches, with at most one
		/// decimal ("1.5 GB"); without it in bytes. With appendIDBad a negative count (a size that
		/// did not fit a long) is shown as zero instead of with a minus sign.
		/// </summary>
		public static string SafeConvert(long bytesCount, IBytesCountUnits units, bool shortenIfNeed, bool appendIDBad = false)
		{
			if (bytesCount < 0 && appendIDBad)
				bytesCount = 0;
			if (bytesCount == 0)
				return units.ZeroBytesCount;
			if (!shortenIfNeed)
				return bytesCount.ToString(CultureInfo.CurrentCulture) + " " + units.B;

			double value = bytesCount;
			string unit = units.B;
			string[] larger = { units.Kb, units.Mb, units.Gb };
			for (int i = 0; i < larger.Length && System.Math.Abs(value) >= 1024; i++)
			{
				value /= 1024;
				unit = larger[i];
			}
			return value.ToString("0.#", CultureInfo.CurrentCulture) + " " + unit;
		}
	}
}
