/*
 * Event data holding the previously and newly selected tab, raised by TopMenu when SelectedTab
 * changes. Both values are set once in the constructor.
 */
using System;

namespace PhoneStick.MainControls
{
	public sealed class SelectedTabChanged : EventArgs
	{
		private TabsEnum _oldTab;
		private TabsEnum _newTab;

		public SelectedTabChanged(TabsEnum oldTab, TabsEnum newTab)
		{
			this._oldTab = oldTab;
			this._newTab = newTab;
		}

		public TabsEnum OldTab { get { return this._oldTab; } private set { this._oldTab = value; } }
		public TabsEnum NewTab { get { return this._newTab; } private set { this._newTab = value; } }
	}
}
