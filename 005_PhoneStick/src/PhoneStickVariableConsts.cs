namespace PhoneStick
{
	/// <summary>
	/// Names of the counters the app keeps in the service's settings.
	/// </summary>
	public static class PhoneStickVariableConsts
	{
		public const string NumberOfAppLaunchesVariableName = "NumberOfAppLaunches";
	}
}
