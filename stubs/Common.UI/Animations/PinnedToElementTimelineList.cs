// Stand-in for the maker's Common.UI PinnedToElementTimelineList: a TimelineList that animates one element.
using System.Windows;

namespace Common.UI.Animations
{
	public class PinnedToElementTimelineList : TimelineList
	{
		public PinnedToElementTimelineList(FrameworkElement element, FrameworkElement containingObject)
			: base(element, containingObject)
		{
		}
	}
}
