namespace PhoneStick.Windows
{
	/// <summary>
	/// The tutorials TutorialWindow shows: music, books and the USB drive ("Points").
	/// </summary>
	public enum Tutorials
	{
		Music,
		Books,
		Points
	}
}
