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

		private object text;

		private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var button = (MetroButton)d;
			if (button.text == null)
				button.text = button.Content;
			if (!button.ShowImage || button.ImageSource == null)
			{
				button.Content = button.text;
				return;
			}
			var panel = new StackPanel { Orientation = Orientation.Horizontal };
			panel.Children.Add(new Image { Source = button.ImageSource, Stretch = Stretch.None, Margin = new Thickness(0, 0, 6, 0) });
			panel.Children.Add(new ContentPresenter { Content = button.text, VerticalAlignment = VerticalAlignment.Center });
			button.Content = panel;
		}
	}
}
