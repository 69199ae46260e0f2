using System.Diagnostics;
using Common.WinInterop.Helpers;

namespace PhoneStick.Presenters
{
	public sealed partial class PresenterHelper
	{
		/// <summary>
		/// The desktop build; the Store build is compiled with MSTORE or MSTORE_FULL.
		/// </summary>
		public static bool IsPhoneStickWin7()
		{
			return !IsPhoneStickWin8();
		}

		public static bool IsPhoneStickWin8()
		{
#if MSTORE || MSTORE_FULL
			return true;
#else
			return false;
#endif
		}

		/// <summary>
		/// Store build: removes the service registration through the setup program.
		/// </summary>
		public void UnregisterServicesOnly(bool wait)
		{
			RunInstaller("-unregister", wait);
		}

		/// <summary>
		/// Store build: registers and starts the services through the setup program.
		/// </summary>
		public void RegisterServicesOnly(bool wait)
		{
			RunInstaller("-register", wait);
		}

		private static void RunInstaller(string arguments, bool wait)
		{
			var process = new Process { StartInfo = new ProcessStartInfo(App.CurrentApp.AppExecutableFile.PhoneStickInstaller(), arguments) };
			if (ProcessHelper.SafeStartProcess(process) && wait)
				process.WaitForExit();
		}
	}
}
