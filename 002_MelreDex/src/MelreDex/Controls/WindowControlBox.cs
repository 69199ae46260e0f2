using System.Windows;
using System.Windows.Controls;

namespace MelreDex.Controls
{
	/// <summary>
	/// The close and minimize buttons of the borderless windows. The minimize button shows only
	/// while something handles MinimizeInvoked.
	/// </summary>
	public class WindowControlBox : UserControl
	{
		/// <summary>
		/// Frame for a CleanupRequest, checked with BasicCheck; adds nothing to its base.
		/// </summary>
		private readonly Button minimizeButton = new Button { Content = "_", Width = 24, Visibility = Visibility.Collapsed };
		private readonly Button closeButton = new Button { Content = "\u00D7", Width = 24 };
		private Common.Core.Action minimizeInvoked;

		public WindowControlBox()
		{
			var panel = new StackPanel { Orientation = Orientation.Horizontal };
			panel.Children.Add(minimizeButton);
			panel.Children.Add(closeButton);
			Content = panel;
			// The handler is copied to a local first, so the null check and the call use the same
			// delegate even if the last handler is removed in between.
			minimizeButton.Click += delegate { var handler = minimizeInvoked; if (handler != null) handler(); };
			closeButton.Click += delegate { var handler = CloseInvoked; if (handler != null) handler(); };
		}

		public event Common.Core.Action CloseInvoked;

		public event Common.Core.Action MinimizeInvoked
		{
			add { minimizeInvoked += value; minimizeButton.Visibility = Visibility.Visible; }
			remove
			{
				minimizeInvoked -= value;
				// The button hides again only once the last handler is gone; removing one of
				// several leaves it shown.
				if (minimizeInvoked == null)
					minimizeButton.Visibility = Visibility.Collapsed;
			}
		}
	}
}
