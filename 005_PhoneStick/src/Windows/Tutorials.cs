namespace PhoneStick.Windows
{
	/// <summary>
	/// The tutorials TutorialWindow shows: music, books and the USB drive ("Points"); the autoplay
	/// selector's disk and network-drive tutorials.
	/// </summary>
	public enum Tutorials
	{
		Music,
		Books,
		Points,
		PhoneStick,
		NetworkDrive
	}
}
