namespace PhoneStick.Presenters
{
	/// <summary>
	/// None is the "not set" default of DevicePresenter.VisualState.
	/// </summary>
	public enum DeviceVisualState
	{
		None,
		Connected,
		Disconnected,
		Awakening,
	}
}
