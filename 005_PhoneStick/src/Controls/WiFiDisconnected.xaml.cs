/*
 * Code-behind for a markup-defined control; the constructor only loads its XAML content.
 */
namespace PhoneStick.Controls
{
	public sealed partial class WiFiDisconnected
	{
		public WiFiDisconnected()
		{
			InitializeComponent();
		}
	}
}
