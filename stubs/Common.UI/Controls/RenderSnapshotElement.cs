// Stand-in for the maker's Common.UI RenderSnapshotElement: a content host whose IsSnapshotShown marks the time its
// content is being animated. The maker's control then draws a bitmap of the content; this one keeps drawing the live
// content, which looks the same and keeps the content in the visual tree (no Loaded/Unloaded during a transition).
using System.Windows;
using System.Windows.Controls;

namespace Common.UI.Controls
{
	public class RenderSnapshotElement : ContentControl
	{
		public static readonly DependencyProperty IsSnapshotShownProperty = DependencyProperty.Register(
			"IsSnapshotShown", typeof(bool), typeof(RenderSnapshotElement), new PropertyMetadata(false));

		public bool IsSnapshotShown
		{
			get { return (bool)GetValue(IsSnapshotShownProperty); }
			set { SetValue(IsSnapshotShownProperty, value); }
		}
	}
}
