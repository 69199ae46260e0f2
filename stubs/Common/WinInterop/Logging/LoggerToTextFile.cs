// Stand-in for the maker's framework: a logger that appends lines to a text file. Open starts a
// dispatcher thread of its own, so writes queued on currentDispatcher run while the program works.
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Common.Core.Logging;

namespace Common.WinInterop.Logging
{
    public class LoggerToTextFile : ILogger
    {
        private readonly string fileName;
        protected TextWriter logWriter;
        protected Dispatcher currentDispatcher;

        public LoggerToTextFile(string fileName)
        {
            this.fileName = fileName;
        }

        public LogMessageLevel LoggerTreshold { get; set; } = LogMessageLevel.Normal;

        public virtual bool Open()
        {
            try
            {
                logWriter = TextWriter.Synchronized(new StreamWriter(fileName, true) { AutoFlush = true });
                using (var ready = new ManualResetEvent(false))
                {
                    var thread = new Thread(() =>
                    {
                        currentDispatcher = Dispatcher.CurrentDispatcher;
                        ready.Set();
                        Dispatcher.Run();
                    }) { IsBackground = true, Name = "LoggerToTextFile" };
                    thread.Start();
                    ready.WaitOne();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual void Close()
        {
            var dispatcher = currentDispatcher;
            if (dispatcher != null)
                dispatcher.InvokeShutdown();
            var writer = logWriter;
            logWriter = null;
            if (writer != null)
                writer.Dispose();
        }

        protected bool CanLog(LogMessageLevel level)
        {
            return logWriter != null && level >= LoggerTreshold;
        }

        public void Log(string message, LogMessageLevel level)
        {
            try
            {
                if (CanLog(level))
                    logWriter.WriteLine(GetLogLineString(DateTime.Now, message, level));
            }
            catch
            {
            }
        }

        protected virtual string GetLogLineString(DateTime time, string message, LogMessageLevel level)
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", time, level, message);
        }
    }
}
