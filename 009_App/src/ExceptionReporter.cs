using System;
using System.IO;
using System.Reflection;
using System.Text;
using Common.WinInterop.ManagedProgram;

namespace App
{
    /// <summary>
    /// Writes error details to a file in the ErrorReports data folder, for the crash reporter to
    /// show (it takes the file as "-errorfile path").
    /// </summary>
    public class ExceptionReporter
    {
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
                {
                    return null;
                }

                string fileName = Path.Combine(directory.FullName, string.Format("{0}_{1:yyyyMMdd_HHmmss_fff}_{2}.txt", source, DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 8)));
                StringBuilder text = new StringBuilder();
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

        /// <summary>
        /// Writes the details of an exception of this program; returns the file, or null.
        /// </summary>
        public string cee679bcf9d0fed6409cc02bf9fa8a533(Exception exception, bool isFatal)
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            AssemblyName name = program.GetName();
            return WriteErrorDetailsFile(name.Name, name.Version.ToString(), exception == null ? string.Empty : exception.ToString(), isFatal);
        }
    }
}
