using System;
using System.ServiceModel;
using MelreDex.Mount.Service;
using MelreDex.TrackReporting;
using MelreDex.WCFServices;
using MelreDex.WCFServices.TrackService;

namespace MelreDex.Presenters
{
	/// <summary>
	/// The main window's per-user counters and tutorial flags, kept by name in the service's
	/// settings (IPSSettingsService run numbers), and its tracks, sent to the track contract.
	/// Without a service a flag reads as not set and a counter as 0.
	/// </summary>
	public sealed class PresenterHelper
	{
		private static readonly PresenterHelper current = new PresenterHelper();
		public static PresenterHelper Current
		{
			get { return current; }
		}

		private PresenterHelper()
		{
		}

		public int GetValueByName(string name)
		{
			return SettingsServiceClient.Current.GetProgramRunNumber(name);
		}

		public void SetValueByName(string name, int value)
		{
			SettingsServiceClient.Current.SetProgramRunNumber(name, value);
		}

		private bool GetFlag(string flag, string user)
		{
			return GetValueByName(flag + "." + user) != 0;
		}

		private void SetFlag(string flag, string user, bool value)
		{
			SetValueByName(flag + "." + user, value ? 1 : 0);
		}

		public bool WasWatchedTutorial_iPhone(string user) { return GetFlag("WatchedTutorial_iPhone", user); }

		public bool WasConfigured_iPhone(string user) { return GetFlag("Configured_iPhone", user); }

		public bool WasConfigured_iPod(string user) { return GetFlag("Configured_iPod", user); }

		public void WatchedTutorial_iPhone(string user, bool value) { SetFlag("WatchedTutorial_iPhone", user, value); }

		public void Configured_iPhone(string user, bool value) { SetFlag("Configured_iPhone", user, value); }

		public void Configured_iPod(string user, bool value) { SetFlag("Configured_iPod", user, value); }

		public bool IsDiskTutorialShown(string user) { return GetFlag("DiskTutorialShown", user); }

		public bool IsNetworkTutorialShown(string user) { return GetFlag("NetworkTutorialShown", user); }

		public void SetDiskTutorialShown(string user, bool value) { SetFlag("DiskTutorialShown", user, value); }

		public void SetNetworkTutorialShown(string user, bool value) { SetFlag("NetworkTutorialShown", user, value); }

		/// <summary>
		/// Sends the track one-way; a missing service loses it.
		/// </summary>
		public void SaveTrackInfo(TrackTypes trackType, params string[] args)
		{
			try
			{
				var factory = new ChannelFactory<ITrackService>(PipeBindingFactory.Create(), new EndpointAddress(WcfUriProvider.GetTrackServiceUri()));
				var channel = factory.CreateChannel();
				channel.SendTrack(new TrackMeasurement { TrackType = trackType, Args = args });
				factory.Close();
			}
			catch (Exception)
			{
			}
		}
	}
}
