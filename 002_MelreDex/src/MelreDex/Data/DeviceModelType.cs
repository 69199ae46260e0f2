namespace MelreDex.Data
{
	/// <summary>
	/// Each device generation and colour has its own value. None (0) means unknown, and the numbers
	/// must stay stable wherever they are stored or sent.
	/// </summary>
	public enum DeviceModelType
	{
		None = 0,
		iPad = 1,
		iPad2Black = 2,
		iPad2White = 3,
		iPad3Black = 4,
		iPad3White = 5,
		iPad4Black = 6,
		iPad4White = 7,
		iPadMiniBlack = 8,
		iPadMiniWhite = 9,
		iPhone1 = 10,
		iPhone3G = 11,
		iPhone3GS = 12,
		iPhone4Black = 13,
		iPhone4White = 14,
		iPhone4SBlack = 15,
		iPhone4SWhite = 16,
		iPhone5Black = 17,
		iPhone5White = 18,
		iPod1 = 19,
		iPod2 = 20,
		iPod3 = 21,
		iPod4Black = 22,
		iPod4White = 23,
		iPod5Black = 24,
		iPod5Red = 25,
		iPod5Pink = 26,
		iPod5Yellow = 27,
		iPod5Silver = 28,
		iPod5Blue = 29,
	}
}
