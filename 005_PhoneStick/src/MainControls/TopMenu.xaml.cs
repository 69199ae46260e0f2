using System;
using System.Windows.Controls;
using System.Windows;
using PhoneStick.Windows;

namespace PhoneStick.MainControls
{
	/// <summary>
	/// Interaction logic for TopMenu.xaml
	/// </summary>
	public sealed partial class TopMenu
	{
		/// <summary>
		/// The visibility binding is built here rather than in XAML because its source is the
		/// static ActivationPresenter.Current instance.
		/// </summary>
		public TopMenu()
		{
			this.easeFunction = new Common.UI.Animations.Easing.CircleEase();
			this.InitializeComponent();

			var multibinding = new System.Windows.Data.MultiBinding();
			var bind1 = new System.Windows.Data.Binding();
			bind1.Source = MelreDex.Activation.ActivationPresenter.Current;
			bind1.Path = new PropertyPath("IsActivated");

			var bind2 = new System.Windows.Data.Binding();
			bind2.Source = MelreDex.Activation.ActivationPresenter.Current;
			bind2.Path = new PropertyPath("IsTrial");

			multibinding.Bindings.Add(bind1);
			multibinding.Bindings.Add(bind2);
			multibinding.Converter = new IsActivatedIsTrialToVisibilityMultiConverter();

			// The activation tab and the register button share one binding, so both are shown or
			// hidden together.
			this.activationBorder.SetBinding(Button.VisibilityProperty, multibinding);
			this.enterRegNumberBtn.SetBinding(Button.VisibilityProperty, multibinding);
		}
	}
}
