// Stand-in for the maker's framework crash hand-off: writes an unhandled exception's details to a
// file for the crash reporter (which deletes it after reading) and remembers the exceptions it has
// handled, so one exception that reaches the program twice is reported once.
using System;
using System.Collections.Generic;
using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class ExceptionReporter
    {
        private static readonly List<Exception> reported = new List<Exception>();

        public static bool IsClosedByUnhandledException(Exception ex)
        {
            lock (reported)
                return reported.Contains(ex);
        }

        /// <summary>
        /// Returns the details, or with toFile the path of the file that holds them; null when the
        /// file cannot be written.
        /// </summary>
        public static string GetExceptionDetails(Exception ex, bool toFile)
        {
            lock (reported)
                reported.Add(ex);

            string details = ex.ToString();
            if (!toFile)
                return details;

            try
            {
                string fileName = Path.GetTempFileName();
                File.WriteAllText(fileName, details);
                return fileName;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
