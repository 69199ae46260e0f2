// Stand-in for the maker's Common.UI RenderSnapshotElement: while IsSnapshotShown is set, the content is
// drawn from a bitmap snapshot so that animating it does not re-render the live controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Common.UI.Controls
{
	public class RenderSnapshotElement : ContentControl
	{
		public static readonly DependencyProperty IsSnapshotShownProperty = DependencyProperty.Register(
			"IsSnapshotShown", typeof(bool), typeof(RenderSnapshotElement), new PropertyMetadata(false, OnIsSnapshotShownChanged));

		public bool IsSnapshotShown
		{
			get { return (bool)GetValue(IsSnapshotShownProperty); }
			set { SetValue(IsSnapshotShownProperty, value); }
		}

		private object liveContent;

		private static void OnIsSnapshotShownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var element = (RenderSnapshotElement)d;
			if ((bool)e.NewValue)
			{
				var visual = element.Content as FrameworkElement;
				if (visual == null || visual.ActualWidth < 1 || visual.ActualHeight < 1)
					return;
				var bitmap = new RenderTargetBitmap((int)visual.ActualWidth, (int)visual.ActualHeight, 96, 96, PixelFormats.Pbgra32);
				bitmap.Render(visual);
				element.liveContent = visual;
				element.Content = new Rectangle { Width = visual.ActualWidth, Height = visual.ActualHeight, Fill = new ImageBrush(bitmap) };
			}
			else if (element.liveContent != null)
			{
				element.Content = element.liveContent;
				element.liveContent = null;
			}
		}
	}
}
