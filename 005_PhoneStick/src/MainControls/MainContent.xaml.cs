/*
 * Sets up the cubic easing used by the tab transitions, loads the XAML, then marks the cancelation
 * object finished.
 */
using System.Windows;
using System.Windows.Controls;
using Common.UI.Animations;

namespace PhoneStick.MainControls
{
	/// <summary>
	/// Interaction logic for MainContent.xaml
	/// </summary>
	public sealed partial class MainContent : Grid
	{
		public MainContent()
		{
			this.easeFunction = new Common.UI.Animations.Easing.CubicEase();
			this.InitializeComponent();

			// The first ChangeTab then starts a transition instead of queuing behind one that
			// never ran.
			this.animationCancelationObj.SetFinished();
		}
	}
}
