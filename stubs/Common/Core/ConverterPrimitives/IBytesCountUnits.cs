// Stand-in for the maker's unit texts contract that BytesCountToStringConverterPrimitive formats with.
namespace Common.Core.ConverterPrimitives
{
	public interface IBytesCountUnits
	{
		string Gb { get; }
		string GbFull { get; }
		string Mb { get; }
		string MbFull { get; }
		string Kb { get; }
		string KbFull { get; }
		string B { get; }
		string BFull { get; }
		string ZeroBytesCount { get; }
		string ZeroBytesCountFull { get; }
	}
}
