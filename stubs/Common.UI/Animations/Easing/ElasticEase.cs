// Stand-in for the maker's Common.UI ElasticEase: the WPF ElasticEase.
using System.Windows;

namespace Common.UI.Animations.Easing
{
	public class ElasticEase : System.Windows.Media.Animation.ElasticEase, IEasingFunction
	{
		protected override Freezable CreateInstanceCore()
		{
			return new ElasticEase();
		}
	}
}
