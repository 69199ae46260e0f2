// Stand-in for the maker's framework crash hand-off: writes an unhandled exception's details to a
// file for the crash reporter (which deletes it after reading) and remembers the exceptions it has
// handled, so one exception that reaches the program twice is reported once. Error details sent to the
// service go to the ErrorReports data folder (the crash reporter takes such a file as "-errorfile path").
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Common.WinInterop.ManagedProgram;

namespace Common.WinInterop.Helpers
{
    public class ExceptionReporter
    {
        private static readonly List<Exception> reported = new List<Exception>();
        private static readonly ExceptionReporter instance = new ExceptionReporter();

        public static ExceptionReporter Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Returns the path of the written file, or null when it could not be written. A fatal
        /// error is marked as such in the file.
        /// </summary>
        public string WriteErrorDetailsFile(string source, string version, string errorDetails, bool isFatal)
        {
            try
            {
                DirectoryInfo directory = DirectoryHelper.GetDirectory("ErrorReports", true);
                if (directory == null)
                    return null;

                string fileName = Path.Combine(directory.FullName, string.Format("{0}_{1:yyyyMMdd_HHmmss_fff}_{2}.txt", source, DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 8)));
                var text = new StringBuilder();
                text.AppendLine("Source: " + source);
                text.AppendLine("Version: " + version);
                text.AppendLine("Time: " + DateTime.Now.ToString("u"));
                text.AppendLine("Fatal: " + isFatal);
                text.AppendLine();
                text.AppendLine(errorDetails);
                File.WriteAllText(fileName, text.ToString());
                return fileName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Writes the details of an exception of this program; returns the file, or null.</summary>
        public string WriteExceptionDetailsFile(Exception exception, bool isFatal)
        {
            AssemblyName name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            return WriteErrorDetailsFile(name.Name, name.Version.ToString(), exception == null ? string.Empty : exception.ToString(), isFatal);
        }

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
