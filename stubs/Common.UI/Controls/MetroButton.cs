// Stand-in for the maker's Common.UI MetroButton: a WPF button that can show an image before its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.UI.Controls
{
	public class MetroButton : Button
	{
		public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
			"ImageSource", typeof(ImageSource), typeof(MetroButton), new PropertyMetadata(null, OnImageChanged));

		public static readonly DependencyProperty ShowImageProperty = DependencyProperty.Register(
			"ShowImage", typeof(bool), typeof(MetroButton), new PropertyMetadata(false, OnImageChanged));

		public ImageSource ImageSource
		{
			get { return (ImageSource)GetValue(ImageSourceProperty); }
			set { SetValue(ImageSourceProperty, value); }
		}

		public bool ShowImage
		{
			get { return (bool)GetValue(ShowImageProperty); }
			set { SetValue(ShowImageProperty, value); }
		}

		private StackPanel imagePanel;
		private object text;

		private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MetroButton)d).Arrange();
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);
			if (newContent != null && newContent == imagePanel)
				return;
			text = newContent;
			Arrange();
		}

		/// <summary>Shows the image and the content side by side while ShowImage is set and an image is given.</summary>
		private void Arrange()
		{
			object content = text;
			if (ShowImage && ImageSource != null)
			{
				imagePanel = new StackPanel { Orientation = Orientation.Horizontal };
				imagePanel.Children.Add(new Image { Source = ImageSource, Stretch = Stretch.None, Margin = new Thickness(0, 0, 6, 0) });
				imagePanel.Children.Add(new ContentPresenter { Content = text, VerticalAlignment = VerticalAlignment.Center });
				content = imagePanel;
			}
			if (Content != content)
				Content = content;
		}
	}
}
