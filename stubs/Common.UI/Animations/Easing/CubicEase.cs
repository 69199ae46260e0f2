// Stand-in for the maker's Common.UI CubicEase: the WPF CubicEase.
using System.Windows;

namespace Common.UI.Animations.Easing
{
	public class CubicEase : System.Windows.Media.Animation.CubicEase, IEasingFunction
	{
		protected override Freezable CreateInstanceCore()
		{
			return new CubicEase();
		}
	}
}
