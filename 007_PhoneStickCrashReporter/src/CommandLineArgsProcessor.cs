/*
 * Reads the crash reporter's command-line arguments and fills the main window with crash details.
 * It may run more than once, and static state carries over between calls. On the first call with a
 * silent mode and an existing "-errorfile" path, it shuts the application down. Otherwise it
 * fetches the main window on the UI thread, builds the crash text and log text, and activates the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using Common.Core;
using System.Windows.Threading;

namespace PhoneStickCrashReporter
{
    public class CommandLineArgsProcessor
    {
        /// <summary>
        /// Cleared in the finally block even on early return or exception, so the silent shutdown
        /// and the system-info fill can only happen on the first call.
        /// </summary>
        private static bool firstProcessing = true;
        /// <summary>
        /// Holds the text of every custom error file read so far, so later calls show earlier
        /// errors ahead of the new one.
        /// </summary>
        private static string errorDetailsFromCustomLocations = "";
        public static void ProcessArgs(string[] args)
        {
            try
            {
                List<string> allArgs = new List<string>(args);
                bool silent = false;
                string errorLocation = null;

                if (allArgs != null)
                {
                    // Windows argument parsing drops the quotes, so -mode="silent" arrives as -mode=silent.
                    if (allArgs.Contains("-mode=\"silent\"") || allArgs.Contains("-mode=silent"))
                        silent = true;

                    var idx = allArgs.IndexOf("-errorfile");
                    // The flag needs a following value: for ["-errorfile","e.txt"], idx is 0 and
                    // Count 2 >= 2, so "e.txt" is taken; a trailing "-errorfile" is ignored.
                    if (idx >= 0 && allArgs.Count >= idx + 2)
                    { 
                        errorLocation = allArgs[idx + 1];
                    }
                }

                bool customErrorLocationExist = false;
                try
                {
                    // If File.Exists throws, the catch leaves the flag false and the file is
                    // treated as absent.
                    customErrorLocationExist = errorLocation != null ? File.Exists(errorLocation) : false;
                }
                catch { }
                if (silent && firstProcessing && customErrorLocationExist)
                {

                    // Shutdown must run on the application's thread, so a call from another thread
                    // goes through AppRootDispatcher.Run.
                    if (Application.Current.CheckAccess()) //main thread
                    {
                        Application.Current.Shutdown();
                    }
                    else // nonmain thread
                    {
                        AppRootDispatcher.Run(() => {
                            Application.Current.Shutdown();
                        });
                    }
                    return;

                }


                MainWindow mainWnd = null;
                // Invoke is synchronous, so mainWnd is set before the null check below.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                    {
                        mainWnd = Application.Current.MainWindow as MainWindow;
                    }));

                if (mainWnd != null)
                {
                    try
                    {
                        // If this file can't be read, the catch skips the whole window update, but
                        // the window is still activated. A missing error, crash or log file adds
                        // nothing.
                        string errorDetails = customErrorLocationExist ? File.ReadAllText(errorLocation) : "";
                        if (errorDetails == null)
                            errorDetails = "";


                        // After error files "A" and then "B", the second call shows "AB" followed
                        // by the crash file.
                        errorDetails = errorDetailsFromCustomLocations = errorDetailsFromCustomLocations + errorDetails;
                        errorDetails += File.Exists(Paths.CrashLocation) ? File.ReadAllText(Paths.CrashLocation) : "";
                        string logDetails = File.Exists(Paths.LogLocation) ? File.ReadAllText(Paths.LogLocation) : "";
                        mainWnd.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                            {
                                mainWnd.CrashText = errorDetails;
                                mainWnd.LogsText = logDetails;
                                // System info is gathered only on the first call.
                                if (firstProcessing)
                                     mainWnd.SysInfoText = InternalFunctions.GetSysInfoText();
                                if (customErrorLocationExist)
                                    mainWnd.CustomErrorLocations.Add(errorLocation);
                            }));
                    }
                    catch { }

                    mainWnd.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() => mainWnd.Activate()));
                }
            }
            finally
            {
                firstProcessing = false;
            }

        }
    }
}
