// Stand-in for the maker's Common.UI AdvancedWindow: a plain WPF window that remembers whether it was closed.
using System;
using System.Windows;

namespace Common.UI.Controls
{
	public class AdvancedWindow : Window
	{
		public bool IsClosed { get; private set; }

		protected override void OnClosed(EventArgs e)
		{
			IsClosed = true;
			base.OnClosed(e);
		}
	}
}
