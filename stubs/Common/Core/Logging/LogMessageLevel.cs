// Stand-in for the maker's framework: log levels, lowest first; a logger writes a level at or above its threshold.
namespace Common.Core.Logging
{
    public enum LogMessageLevel : byte
    {
        Trace,
        Debug,
        Detail,
        Extended,
        Normal,
        Info,
        Information,
        Service,
        Warning,
        Important,
        ImportantInformation,
    }
}
