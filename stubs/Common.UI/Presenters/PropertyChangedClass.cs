// Stand-in for the maker's Common.UI presenter base: raises PropertyChanged.
using System.ComponentModel;

namespace Common.UI.Presenters
{
	public abstract class PropertyChangedClass : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
