namespace PhoneStick.Presenters
{
	/// <summary>
	/// States that the presenters track for a single mount point.
	/// </summary>
	public enum MountPointStates
	{
		Stable,
		Mounting,
		Ejecting,
		Enabled,
	}
}
