// Stand-in for the maker's Common.UI SpritesButton: a WPF button.
using System.Windows.Controls;

namespace Common.UI.Controls.Buttons
{
	public class SpritesButton : Button
	{
	}
}
