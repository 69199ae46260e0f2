// Stand-in for the maker's Common.UI animation extension: starts a TimelineList for an element.
using System.Windows;

namespace Common.UI.Animations
{
	public static class ControlAnimationExtender
	{
		public static PinnedToElementTimelineList CreateAnimationList(this FrameworkElement element, FrameworkElement containingObject = null)
		{
			return new PinnedToElementTimelineList(element, containingObject);
		}
	}
}
