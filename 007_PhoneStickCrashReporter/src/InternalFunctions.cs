using System;
using System.IO;
using System.Text;
using System.Windows;
using Common.WinInterop.Helpers;

namespace PhoneStickCrashReporter
{
    /// <summary>
    /// The reporter's system-information text and its end.
    /// </summary>
    public static class InternalFunctions
    {
        public static string GetSysInfoText()
        {
            var text = new StringBuilder();
            text.AppendLine("OS: " + SystemInfoData.Current.OsVersion + " (" + SystemInfo.OsVersion + ")");
            text.AppendLine("64-bit OS: " + Environment.Is64BitOperatingSystem);
            // Environment.Version gives the common language runtime version, not the framework
            // release number.
            text.AppendLine(".NET: " + Environment.Version);
            text.AppendLine("Processors: " + Environment.ProcessorCount);
            text.AppendLine("Culture: " + System.Globalization.CultureInfo.CurrentCulture.Name);
            text.AppendLine("App version: " + Common.Core.Paths.RunningAppVersion);
            return text.ToString();
        }

        /// <summary>
        /// Deletes the crash file that was shown and ends the reporter.
        /// </summary>
        public static void CloseApp(string crashLocation)
        {
            // Any delete failure, including a null or malformed path, is swallowed so that the
            // shutdown below always runs. A missing file is not an error for File.Delete.
            try
            {
                File.Delete(crashLocation);
            }
            catch { }
            Application.Current.Shutdown();
        }
    }
}
