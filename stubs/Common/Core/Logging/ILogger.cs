// Stand-in for the maker's framework: a log sink.
namespace Common.Core.Logging
{
    public interface ILogger
    {
        void Log(string message, LogMessageLevel level);
    }
}
