// Stand-in for the maker's Common.UI event arguments carrying one string.
using System;

namespace Common.UI.Controls
{
	public class StringEventArgs : EventArgs
	{
		public StringEventArgs(string value)
		{
			Value = value;
		}

		public string Value { get; private set; }
	}
}
