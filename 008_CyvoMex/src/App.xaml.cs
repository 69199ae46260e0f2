using System.Windows;

namespace CyvoMex {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public sealed partial class App : System.Windows.Application {
	}
}
