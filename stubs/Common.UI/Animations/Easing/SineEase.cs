// Stand-in for the maker's Common.UI SineEase: the WPF SineEase.
using System.Windows;

namespace Common.UI.Animations.Easing
{
	public class SineEase : System.Windows.Media.Animation.SineEase, IEasingFunction
	{
		protected override Freezable CreateInstanceCore()
		{
			return new SineEase();
		}
	}
}
