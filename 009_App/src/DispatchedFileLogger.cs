/*
 * Writes log lines to a text file, either directly through the base logger or queued onto a
 * dispatcher. Every line is formatted from one resource format string that takes the level,
 * category, timestamp and message.
 */
using System;
using System.Windows.Threading;

using Common.Core.Logging;
using Common.WinInterop.Logging;

namespace App {

    public class DispatchedFileLogger : Common.WinInterop.Logging.LoggerToTextFile {

        public DispatchedFileLogger(string fileName)
            : base(fileName) {}

        public void LogOnDispatcher(string category, string message, LogMessageLevel level) {
            // The timestamp is taken here, so a queued entry shows when it was logged, not when
            // the dispatcher ran it.
            var state = new { Timestamp = System.DateTime.Now, Owner = this, Category = category, Message = message, Level = level };
            currentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Common.Core.Action)(
                delegate {
                    state.Owner.WriteEntry(state.Timestamp, state.Category, state.Message, state.Level);
                }));
        }


        protected virtual void WriteEntry(DateTime timestamp, string category, string message, LogMessageLevel level)
        {
            try {
                if (!CanLog(level)) {
                    return;
                }
                // Any failure while writing is swallowed, so a queued entry never throws on the
                // dispatcher.
                logWriter.WriteLine(FormatLogLine(timestamp, category, message, level));
            } catch {
            }
        }

        protected sealed override string GetLogLineString(DateTime time, string message, LogMessageLevel level) {
            return FormatLogLine(time, StringResources.ReadString(3661), message, level);
        }

        protected virtual string FormatLogLine(DateTime timestamp, string category, string message, LogMessageLevel level) {
            // Format arguments: 0 is the level as a byte, 1 the category, 2 the timestamp and 3
            // the message.
            return string.Format(StringResources.ReadString(3676), (byte)level, category, timestamp, message);
        }
        
    }
}
