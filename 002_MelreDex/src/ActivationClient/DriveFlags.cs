/*
 * Combinable drive capability bits; e.g. Read | Write | Usb gives 1+2+16 = 19.
 */
using System;

namespace ActivationClient
{
	[Flags]
	public enum DriveFlags
	{
		None = 0,
		Read = 1,
		Write = 2,
		Eject = 4,
		Paired = 8,
		Usb = 16,
		WiFi = 32,
	}
}
