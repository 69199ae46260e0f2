using System;

namespace PhoneStick.Services
{
	/// <summary>
	/// The version of this build, as the assembly carries it.
	/// </summary>
	public static class BuildSettings
	{
		public static Version AppVersion
		{
			get { return typeof(BuildSettings).Assembly.GetName().Version; }
		}
	}
}
