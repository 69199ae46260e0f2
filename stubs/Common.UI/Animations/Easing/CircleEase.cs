// Stand-in for the maker's Common.UI CircleEase: the WPF CircleEase.
using System.Windows;

namespace Common.UI.Animations.Easing
{
	public class CircleEase : System.Windows.Media.Animation.CircleEase, IEasingFunction
	{
		protected override Freezable CreateInstanceCore()
		{
			return new CircleEase();
		}
	}
}
