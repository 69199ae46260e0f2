#region Using directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Common.Core;
using Common.Core.Logging;
using Common.Core.WCFHelpers;
using Common.WinInterop.Helpers;
using Common.WinInterop.ManagedProgram;
using Common.WinInterop.SingleInstance;
using NativeInterop;
using PhoneStick.PSCore;
using PhoneStickDriveMessages;
using IncorrectFormat;
#endregion

namespace PhoneStickTrayAgent
{
/// <summary>Class Program is the class containing main entry point of the program.</summary>
public sealed class Program: SingleInstanceProgramBase
{
	#region Constructor
	/// <summary>Constructor of class Program.</summary>
	public Program() : base() { }
	#endregion

	#region Public methods
	/// <summary>Main entry point of the program.</summary>
	/// <param name="args">Command-line arguments of the program.</param>
	/// <returns>Exit code of the program.</returns>
	[STAThread()]
	public static int Main(string[] args)
	{
		// Create new object of type Program.
		Program program = new Program { ImplementationUsed = SingleInstanceImplementation.ConnectedWCF };

		// Switches are matched exactly and case-sensitively against whole arguments; a null args
		// array leaves both modes off and the tray application runs.
		program.isDriveMessagesExecutable = (args != null)
			? (Array.IndexOf(args, DriveMessagesArg) >= 0) : false;
		program.isIncorrectFormatExecutable = (args != null)
			? (Array.IndexOf(args, IncorrectFormatArg) >= 0) : false;

		string logFileName = PSConstants.TrayProgramId;
		if (program.isDriveMessagesExecutable) logFileName = PSConstants.DriveMessagesProgramId;
		// The checks run in order, so when both switches are given the wrong-format log name wins,
		// matching the precedence in ProgramId.
		if (program.isIncorrectFormatExecutable) logFileName = PSConstants.IncorrectFormatProgramId;

		program.CurrentLogger = new FileLogger(logFileName);

		// Run main function
		return program.Run(args);
	}
	/// <summary>Gets and sets unique identifier of program.</summary>
	public override string ProgramId
	{
		get
		{
			string programIdValue = PSConstants.TrayProgramId;
			// Drive messages, wrong-format notice and tray each get their own id; a later check
			// overrides an earlier one, so the wrong-format mode has highest precedence.
			if (isDriveMessagesExecutable) programIdValue = PSConstants.DriveMessagesProgramId;
			if (isIncorrectFormatExecutable) programIdValue = PSConstants.IncorrectFormatProgramId;
			return programIdValue;
		}
		// Read-only by design: the id is derived from the start arguments, so a setter would let
		// it drift from the mode the process actually runs in.
		set { throw new NotSupportedException("Property ProgramId is supposed to be read-only."); }
	}
	/// <summary>Gets and sets name of inter-process semaphore to be locked for mutually exclusive execution of whole program.</summary>
	public override string OtherProcessesExecutionLockingSemaphoreName
	{
		// The semaphore name is the same in all three modes, while ProgramId differs per mode.
		get { return AppNames.ProgramName; }
		set { throw new NotSupportedException("Property OtherProcessesExecutionLockingSemaphoreName is supposed to be read-only."); }
	}
	/// <summary>Gets command-line argument which can be used to start program instance as the first instance forcibly.</summary>
	public override string ForceFirstInstanceCommandLineArgument
	{
		get { return Common.Core.Constants.ForceFirstInstanceCommandLineArgument; }
	}
	/// <summary>Method is invoked to start the program instance as the first instance.</summary>
	/// <param name="argsList">List of command-line arguments of the program.</param>
	/// <returns>Exit code of the program.</returns>
	public override int RunFirstInstance(List<string> argsList)
	{
		if (isDriveMessagesExecutable)
		{
			PhoneStickDriveMessages.App driveMessagesApp = new PhoneStickDriveMessages.App();
			driveMessagesApp.InitializeComponent();
			return driveMessagesApp.Run();
		}

		if (isIncorrectFormatExecutable)
		{
			IncorrectFormat.App incorrectFormatApp = new IncorrectFormat.App(argsList);
			incorrectFormatApp.InitializeComponent();
			return incorrectFormatApp.Run();
		}
		
		App trayApp = new App();
		trayApp.InitializeComponent();
		return trayApp.Run();
	}
	/// <summary>Method is invoked to start the program instance as the second instance.</summary>
	/// <param name="argsList">List of command-line arguments of the program.</param>
	/// <returns>Exit code of the program.</returns>
	public override int RunSecondInstance(List<string> argsList)
	{
		// A later instance does no work of its own and exits with success.
		return GetStandardSuccessExitCode();
	}
	/// <summary>Method is invoked to react on instance of program being started (with passed arguments).</summary>
	/// <param name="args">List of command-line arguments of the program.</param>
	public override void OnExternalArgumentsArrived(string[] args)
	{
		// The bring foreground window mechanism
		if (args != null && Array.IndexOf(args, IncorrectFormatArg) >= 0 && IncorrectFormat.App.CurrentApp != null)
		{
			// Invoke runs on the notice's UI thread at Send priority because its window may only
			// be touched from that thread; the call blocks until the reopen is done.
			IncorrectFormat.App.CurrentApp.Dispatcher.Invoke(
				DispatcherPriority.Send,
				(Common.Core.Action)
				(() =>
					 {
						 IncorrectFormat.MainWindow mainWindow = IncorrectFormat.App.CurrentApp.MainWindow as IncorrectFormat.MainWindow;

						 // The reopen is skipped when the main window is not the notice window,
						 // for example while it is still being created.
						 if (mainWindow != null)
						 {
							 // The open notice is closed and rebuilt from the new arguments
							 // instead of being refreshed in place, so its data always reflects
							 // the latest request.
							 mainWindow.FullClose();

							 IncorrectFormat.App.CurrentApp.PrepareData(new List<string>(args));
							 IncorrectFormat.App.CurrentApp.ShowWindow();
						 }
					 }
					)
				);
		}
	}
	/// <summary>Method to construct WCF endpoint identifiers.</summary>
	/// <param name="processId">ID unique of process under which the WCF functionality will be running.</param>
	/// <returns>WCF endpoint object.</returns>
	public override WCFUriBase GetSingleInstanceWcfUri(int processId)
	{
		// Each process gets its own pipe address keyed by its process id.
		return SingleInstanceWcfUri.Create(ProgramId, processId.ToString());
	}
	/// <summary>Method to act upon unhandled exception.</summary>
	/// <param name="ex">Unhandled exception.</param>
	/// <returns>Value indicating whether to handle the exception as handled (True) or not (False).</returns>
	public override bool OnUnhandledException(Exception ex)
	{
		if (ExceptionReporter.IsClosedByUnhandledException(ex) == false)
		{
			string exceptionDetails = ExceptionReporter.GetExceptionDetails(ex, true);

			if (exceptionDetails != null)
			{
				bool isProcessStarted =
					ProcessHelper.SafeStartProcess(
						new System.Diagnostics.Process
							{
								StartInfo = new System.Diagnostics.ProcessStartInfo(
									PathResolver.GetFullPath(ProgramConstants.ReportCrashExe),
									String.Format("{0}\"{1}\"", ProgramConstants.CrashInfoCommandLineArg, exceptionDetails))
							});

				// The exception is treated as handled only if the crash reporter could not be
				// started; once it starts, the default handling goes on and the process ends.
				return !isProcessStarted;
			}
			
			// Without details there is nothing to pass to the crash reporter, so the exception is
			// reported as handled.
			return true;
		}

		// Exceptions that already closed the program by an unhandled exception are passed on
		// unhandled.
		return false;
	}
	#endregion

	#region Private fields
	private const string DriveMessagesArg = "/DriveMessages";
	private const string IncorrectFormatArg = "/IncorrectFormat";
	private bool isDriveMessagesExecutable = false;
	private bool isIncorrectFormatExecutable = false;
	#endregion
}
} // namespace PhoneStickTrayAgent
