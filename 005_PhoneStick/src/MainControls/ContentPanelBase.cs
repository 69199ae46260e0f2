/*
 * Base user control that overrides the default Width to 869 for itself and its subclasses.
 */
namespace PhoneStick.MainControls {
	using System.Windows;
	using System.Windows.Controls;

	public class ContentPanelBase : UserControl {
		static ContentPanelBase()
		{
			WidthProperty.OverrideMetadata(typeof(ContentPanelBase), new FrameworkPropertyMetadata(869.0));
		}
	}
}
