namespace PhoneStick.MainControls
{
	/// <summary>
	/// The tabs of the main window in their order from left to right; MainContent slides by
	/// comparing them.
	/// </summary>
	public enum TabsEnum
	{
		Null,
		Devices,
		Settings,
		About,
		Tutorial,
		Activation,
	}
}
