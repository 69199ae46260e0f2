using System;
using System.Diagnostics;
using System.ServiceModel;
using MelreDex.WCFServices;
using MelreDex.WCFServices.LifetimeService;

namespace Support
{
	/// <summary>
	/// Client of the service's lifetime contract (ILifetimeService): when the service asks this
	/// program to end, UICallbackRequested is raised with the service's arguments, on the WCF thread.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public sealed class SessionHub : DuplexServiceClient<ILifetimeService>, ILifetimeEventsSubscriber
	{
		private static readonly SessionHub checks = new SessionHub();
		public static SessionHub Checks
		{
			get { return checks; }
		}

		private SessionHub()
		{
		}

		protected override Uri Address
		{
			get { return WcfUriProvider.GetLifetimeServiceUri(); }
		}

		protected override bool Subscribe(ILifetimeService service)
		{
			return service.SubscribeToLifetimeEvents(SubscriberId);
		}

		public event Action<string[]> UICallbackRequested;

		public bool IsAvailable()
		{
			return Connect();
		}

		void ILifetimeEventsSubscriber.OnTerminationRequired(string processName, string[] args)
		{
			if (IsThisProcess(processName))
				Raise(UICallbackRequested, args);
		}

		void ILifetimeEventsSubscriber.OnStartRequired(string processName, string[] args)
		{
		}

		/// <summary>
		/// The service names a program by its file name, with or without ".exe" or a folder, or
		/// every worker by "AllProcesses" (LifetimeService2.RequestTermination's default).
		/// </summary>
		private static bool IsThisProcess(string processName)
		{
			if (string.IsNullOrEmpty(processName))
				return false;
			if (processName == "AllProcesses")
				return true;
			string name = System.IO.Path.GetFileNameWithoutExtension(processName);
			return string.Equals(name, Process.GetCurrentProcess().ProcessName, StringComparison.OrdinalIgnoreCase);
		}
	}
}
