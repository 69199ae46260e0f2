// Stand-in for the maker's Common.UI Bitmap: an image element drawn at its pixel size.
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.UI.Controls
{
	public class Bitmap : Image
	{
		public Bitmap()
		{
			Stretch = Stretch.None;
			SnapsToDevicePixels = true;
		}
	}
}
