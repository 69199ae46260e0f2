// Stand-in for the maker's framework: the process-wide log entry point; writes to the current logger.
namespace Common.Core.Logging
{
    public static class Logger
    {
        public static ILogger CurrentLogger { get; set; }

        public static void Log(string message, LogMessageLevel level)
        {
            var logger = CurrentLogger;
            if (logger != null)
                logger.Log(message, level);
        }

        public static void DebugLog(string message)
        {
            Log(message, LogMessageLevel.Debug);
        }
    }
}
