using System;
using System.ServiceModel;
using MelreDex.WCFServices.ErrorReporting;
using Common.WinInterop.Helpers;

namespace App
{
    /// <summary>
    /// Error reporting service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ErrorReportingService : IErrorReportingService
    {
        /// <summary>
        /// Reports the error on this machine.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="version">The version.</param>
        /// <param name="errorDetails">The error details.</param>
        public void ReportError(string source, string version, string errorDetails)
        {
            // save the file
            string errorFile = ExceptionReporter.Instance.WriteErrorDetailsFile(source, version, errorDetails, false);

            // notify the user
            // report in the interactive user session as a ProcessInfo window
            ProcessHelper.CreateProcessAsUser(PathResolver.GetFullPath(StringResources.ReadString(5547)),
                                                         errorFile == null ? null : "-errorfile \"" + errorFile + "\"",
                                                         null, StringResources.ReadString(5530),
                                                         SessionWatcherService.Instance.ActiveSessionId, 10u);
        }
    }
}
