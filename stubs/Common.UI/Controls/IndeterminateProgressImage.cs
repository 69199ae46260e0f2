// Stand-in for the maker's Common.UI IndeterminateProgressImage: a busy indicator without a known end.
using System.Windows.Controls;

namespace Common.UI.Controls
{
	public class IndeterminateProgressImage : ProgressBar
	{
		public IndeterminateProgressImage()
		{
			IsIndeterminate = true;
		}
	}
}
