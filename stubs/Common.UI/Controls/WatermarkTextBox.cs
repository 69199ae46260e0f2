// Stand-in for the maker's Common.UI WatermarkTextBox: a text box whose typed text is kept in RealText,
// with RealTextChached raised on each change.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.UI.Controls
{
	public class WatermarkTextBox : TextBox
	{
		public static readonly DependencyProperty RealTextProperty = DependencyProperty.Register(
			"RealText", typeof(string), typeof(WatermarkTextBox),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRealTextChanged));

		public static readonly DependencyProperty RealTextForegroundProperty = DependencyProperty.Register(
			"RealTextForeground", typeof(Brush), typeof(WatermarkTextBox), new PropertyMetadata(null, OnRealTextForegroundChanged));

		public event EventHandler<StringEventArgs> RealTextChached;

		public string RealText
		{
			get { return (string)GetValue(RealTextProperty); }
			set { SetValue(RealTextProperty, value); }
		}

		public Brush RealTextForeground
		{
			get { return (Brush)GetValue(RealTextForegroundProperty); }
			set { SetValue(RealTextForegroundProperty, value); }
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			if (RealText != Text)
				RealText = Text;
		}

		private static void OnRealTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var box = (WatermarkTextBox)d;
			var text = (string)e.NewValue ?? string.Empty;
			if (box.Text != text)
				box.Text = text;
			var handler = box.RealTextChached;
			if (handler != null)
				handler(box, new StringEventArgs(text));
		}

		private static void OnRealTextForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
				((WatermarkTextBox)d).Foreground = (Brush)e.NewValue;
		}
	}
}
