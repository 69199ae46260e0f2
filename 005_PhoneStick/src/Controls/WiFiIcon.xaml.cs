/*
 * Code-behind for a markup-defined icon; the constructor only loads its XAML content.
 */
namespace PhoneStick.Controls
{
	public sealed partial class WiFiIcon
	{
		public WiFiIcon()
		{
			InitializeComponent();
		}
	}
}
