namespace PhoneStick.Presenters
{
	/// <summary>
	/// Connection and mount states in which a device can be shown.
	/// </summary>
	public enum DeviceStatus
	{
		NotConnected,
		ConnectedNotMounted,
		ConnectedMounted,
		Connected,
	}
}
