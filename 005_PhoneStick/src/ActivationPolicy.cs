using ActivationClient;
using MelreDex.Mount.Service;

namespace PhoneStick
{
	/// <summary>
	/// Whether the first start shows the welcome screen: the service asks for it (its
	/// ShowWelcomeScreen setting) and can activate; PinCheckEvent stores the answer.
	/// </summary>
	public sealed class ActivationPolicy
	{
		private static readonly ActivationPolicy current = new ActivationPolicy();
		public static ActivationPolicy Current
		{
			get { return current; }
		}

		public bool IsActivationRequited()
		{
			return SettingsServiceClient.Current.GetShowWelcomeScreen();
		}

		public bool IsActivationSupported()
		{
			return ActivationManager.Current.Connect();
		}

		public void PinCheckEvent(bool showAgain)
		{
			SettingsServiceClient.Current.SetShowWelcomeScreen(showAgain);
		}
	}
}
