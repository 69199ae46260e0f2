/*
 * Lets the SelectedTab dependency property drive the top menu. Clicking a tab border sets it. The
 * change callback raises SelectedTabChanged, then slides and resizes the highlight border under
 * the chosen tab and animates the highlight and text colours. The highlight's left offset is the
 * sum of the measured widths of the tabs before it, in the fixed order Devices, Settings, About,
 * Tutorial, Activation.
 */
using System;
using System.Windows;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using System.Windows.Input;
using MelreDex;
using PhoneStick.Windows;

namespace PhoneStick.MainControls
{
	public sealed partial class TopMenu
	{
		/// <summary>
		/// Defaults to Devices. WPF calls the change callback only when the value actually changes,
		/// so the default itself triggers no animation.
		/// </summary>
		public static readonly DependencyProperty SelectedTabProperty = DependencyProperty.Register("SelectedTab", typeof(TabsEnum), typeof(TopMenu), new FrameworkPropertyMetadata(TabsEnum.Devices, OnSelectedTabChanged));

		private const int DURATION = 400;
		private Common.UI.Animations.Easing.IEasingFunction easeFunction;

		public event Action<SelectedTabChanged> SelectedTabChanged;

		public TabsEnum SelectedTab
		{
			get { return (TabsEnum)GetValue(SelectedTabProperty); }
			set { SetValue(SelectedTabProperty, value); }
		}

		/// <summary>
		/// Forwards to the instance method. Note the argument order: new value first, then old.
		/// </summary>
		static void OnSelectedTabChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var vm = sender as TopMenu;
			if (vm != null)
			{
				vm.OnSelectedTabChanged((TabsEnum)e.NewValue, (TabsEnum)e.OldValue);
			}
		}

		void OnSelectedTabChanged(TabsEnum newValue, TabsEnum oldValue)
		{
			// Copying the delegate to a local first means a handler removed after the null check
			// can't cause a null call.
			var save = this.SelectedTabChanged;
			if (save != null)
				save(new SelectedTabChanged(oldValue, newValue));

			// DesiredSize is zero before the first layout pass. Measuring with unlimited space
			// gives each border its natural width, so offsets are right even then. A collapsed
			// border still measures to zero.
			if (this.devicesBorder.DesiredSize.Width == 0)
				this.devicesBorder.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

			if (this.settingsBorder.DesiredSize.Width == 0)
				this.settingsBorder.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

			if (this.aboutBorder.DesiredSize.Width == 0)
				this.aboutBorder.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

			if (this.activationBorder.DesiredSize.Width == 0)
				this.activationBorder.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

			if (this.tutorialBorder.DesiredSize.Width == 0)
				this.tutorialBorder.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));


			// Example: with widths Devices 80, Settings 90, About 70, selecting About moves the
			// highlight to 170 with width 70. Null or any other value moves nothing.
			switch(newValue)
			{
				case TabsEnum.Devices:
					// Only Devices passes animateColor: a dark highlight with white text. Every
					// other tab gets a light highlight with dark text.
					this.MoveTab(newValue, oldValue, 0, this.devicesBorder.DesiredSize.Width, true);
					break;

				case TabsEnum.Settings:
					this.MoveTab(newValue, oldValue, this.devicesBorder.DesiredSize.Width, this.settingsBorder.DesiredSize.Width);
					break;

				case TabsEnum.About:
					this.MoveTab(newValue, oldValue, this.devicesBorder.DesiredSize.Width + this.settingsBorder.DesiredSize.Width, this.aboutBorder.DesiredSize.Width);
					break;

				case TabsEnum.Tutorial:
					this.MoveTab(newValue, oldValue, this.devicesBorder.DesiredSize.Width + this.settingsBorder.DesiredSize.Width + this.aboutBorder.DesiredSize.Width,
						this.tutorialBorder.DesiredSize.Width);
					break;

				case TabsEnum.Activation:
					this.MoveTab(newValue, oldValue, this.devicesBorder.DesiredSize.Width + this.settingsBorder.DesiredSize.Width + this.aboutBorder.DesiredSize.Width + this.tutorialBorder.DesiredSize.Width,
						this.activationBorder.DesiredSize.Width);
					break;

				default: break;
			}
		}

		void MoveTab(TabsEnum tab, TabsEnum oldTab, double offset, double width, bool animateColor = false)
		{
			// Animates the highlight's left margin to offset and its width to width. HoldEnd keeps
			// the final values after the animation ends.
			this.selectBorder.CreateAnimationList(this)
			.EasingMarginSlideTo(new System.Windows.Duration(TimeSpan.FromMilliseconds(DURATION)), offset, null, null, null, this.easeFunction, System.Windows.Media.Animation.FillBehavior.HoldEnd)
			.EasingSizeSlideTo(new System.Windows.Duration(TimeSpan.FromMilliseconds(DURATION)), width, -1, this.easeFunction, System.Windows.Media.Animation.FillBehavior.HoldEnd)
			.Begin();

			var highlightColorAnimation = new System.Windows.Media.Animation.ColorAnimation();
			highlightColorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(DURATION));

			var textColorAnimation = new System.Windows.Media.Animation.ColorAnimation();
			textColorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(DURATION));

			var devicesTextColorAnimation = new System.Windows.Media.Animation.ColorAnimation();
			devicesTextColorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(DURATION));
			devicesTextColorAnimation.To = System.Windows.Media.Color.FromArgb(255, 51, 51, 51);

			// Devices is the only tab whose text turns white, so leaving it is the only case that
			// must fade its text back to dark.
			var dline = (System.Windows.Media.SolidColorBrush)this.deviceText.Foreground;
			if(oldTab == TabsEnum.Devices)
				dline.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, devicesTextColorAnimation);

			if (animateColor)
			{
				highlightColorAnimation.To = System.Windows.Media.Color.FromArgb(255, 51, 51, 51);
				textColorAnimation.To = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
			}
			else
			{
				highlightColorAnimation.To = System.Windows.Media.Color.FromArgb(255, 229, 229, 229);
				textColorAnimation.To = System.Windows.Media.Color.FromArgb(255, 51, 51, 51);
			}

			// The highlight background and tab text foregrounds must be unfrozen SolidColorBrushes
			// for the casts and BeginAnimation to work.
			var brush = (System.Windows.Media.SolidColorBrush)this.selectBorder.Background;
			brush.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, highlightColorAnimation);


			System.Windows.Media.SolidColorBrush line = null;

			// Picks the text brush of the newly selected tab. A tab without a case leaves line
			// null and its text unanimated.
			switch(tab)
			{
				case TabsEnum.Devices:
					line = (System.Windows.Media.SolidColorBrush)this.deviceText.Foreground;
					break;

				case TabsEnum.Settings:
					line = (System.Windows.Media.SolidColorBrush)this.settingsText.Foreground;
					break;

				case TabsEnum.About:
					line = (System.Windows.Media.SolidColorBrush)this.aboutText.Foreground;
					break;

				case TabsEnum.Tutorial:
					line = (System.Windows.Media.SolidColorBrush)this.tutorialText.Foreground;
					break;

				case TabsEnum.Activation:
					line = (System.Windows.Media.SolidColorBrush)this.activationsText.Foreground;
					break;

				default: break;
			}

			if (line != null)
				line.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, textColorAnimation);
		}

		/// <summary>
		/// Clicking the already selected tab sets an equal value, which raises no change and
		/// animates nothing.
		/// </summary>
		void devicesBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.SelectedTab = TabsEnum.Devices;
		}

		void settingsBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.SelectedTab = TabsEnum.Settings;
		}

		void aboutBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.SelectedTab = TabsEnum.About;
		}

		void activationBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.SelectedTab = TabsEnum.Activation;
		}

		void tutorialBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.SelectedTab = TabsEnum.Tutorial;
		}

		/// <summary>
		/// Shows the shared activation window and brings it to the front.
		/// </summary>
		private void enterRegNumber_Click(object sender, RoutedEventArgs e)
		{
			ActivationWindow.Current.Show();
			ActivationWindow.Current.Activate();
		}
	}
}
