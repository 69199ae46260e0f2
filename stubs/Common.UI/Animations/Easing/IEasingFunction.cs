// Stand-in for the maker's Common.UI easing interface: the WPF easing function.
namespace Common.UI.Animations.Easing
{
	public interface IEasingFunction : System.Windows.Media.Animation.IEasingFunction
	{
	}
}
