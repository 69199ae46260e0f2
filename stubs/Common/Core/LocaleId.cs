// Stand-in for the maker's locale identifier; the main app only keeps one and compares it.
namespace Common.Core
{
	public enum LocaleId
	{
		Neutral,
	}
}
