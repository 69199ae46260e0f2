/*
 * Code-behind for a label control that exposes a background brush and a text as dependency
 * properties, so markup can bind or style them.
 */
using System.Windows;
using System.Windows.Media;

namespace PhoneStick.Controls
{
	public sealed partial class TutorialLabel
	{
		public static readonly DependencyProperty TextBackgroundProperty = DependencyProperty.Register(
			"TextBackground", typeof(Brush), typeof(TutorialLabel), new UIPropertyMetadata(null));
		/// <summary>
		/// Text falls back to Stuff when no value is set, while TextBackground falls back to null.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(string), typeof (TutorialLabel), new UIPropertyMetadata("Stuff"));

		public TutorialLabel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// These wrappers only forward to GetValue and SetValue; bindings and styles set the
		/// dependency properties directly, so logic added here would be skipped.
		/// </summary>
		public Brush TextBackground { get { return (Brush)GetValue(TextBackgroundProperty); } set { SetValue(TextBackgroundProperty, value); } }
		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
	}
}
