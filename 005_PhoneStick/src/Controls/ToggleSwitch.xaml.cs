/*
 * A two-position switch whose inner grid slides sideways through its left margin: margin 0 is the
 * on position and a margin of -PartWidth is the off position. Changing IsToggled moves the grid
 * straight to the matching end through its change callback. A thumb drag or a click on either
 * border animates the grid for 200 ms, and IsToggled is assigned inside the callback handed to
 * Begin. IsStaticReadWrite hides the thumb, blocks input and holds IsToggled at false, both
 * directly and through coercion.
 */
namespace PhoneStick.Controls {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media.Animation;
	using Common.UI.Animations;
	using Common.UI.Animations.Easing;
	using CircleEase = Common.UI.Animations.Easing.CircleEase;

	public sealed partial class ToggleSwitch : UserControl {
		public ToggleSwitch()
		{
			this.InitializeComponent();
			// WPF does not invoke a property-changed callback for a default value, so the starting
			// margin is set here; with the default false the grid starts at -PartWidth, the off
			// end.
			this.OnIsToggledChanged(this.IsToggled, false);
		}

		/// <summary>
		/// The distance the grid slides and the width of the third column, 87 unless set.
		/// </summary>
		public static readonly DependencyProperty PartWidthProperty =
			DependencyProperty.Register("PartWidth", typeof(double), typeof(ToggleSwitch),
				new UIPropertyMetadata(87.0));
		public double PartWidth {
			get { return (double)this.GetValue(PartWidthProperty); }
			set { this.SetValue(PartWidthProperty, value); }
		}

		public static readonly DependencyProperty IsStaticReadWriteProperty =
			DependencyProperty.Register("IsStaticReadWrite", typeof(bool), typeof(ToggleSwitch),
				new FrameworkPropertyMetadata(false, OnIsStaticReadWriteChanged));
		public bool IsStaticReadWrite {
			get { return (bool)this.GetValue(IsStaticReadWriteProperty); }
			set { this.SetValue(IsStaticReadWriteProperty, value); }
		}
		/// <summary>
		/// Column widths are computed from PartWidth at the moment of the switch and are not
		/// updated if PartWidth changes later; with 87, the third column is 93 while static and 87
		/// otherwise.
		/// </summary>
		static void OnIsStaticReadWriteChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var instance = sender as ToggleSwitch;
			if (instance != null) {
				var value = (bool)e.NewValue;

				if (value) {
					instance.secondColumn.Width = new GridLength(0);
					instance.thirdColumn.Width = new GridLength(instance.PartWidth + 6);
					instance.thumbControl.Visibility = Visibility.Collapsed;
					instance.IsHitTestVisible = false;
					// Coercion runs only when IsToggled itself is set, so switching static on must
					// clear an existing true value here. Switching static off leaves IsToggled
					// unchanged.
					instance.IsToggled = false;
				}
				else {
					instance.secondColumn.Width = new GridLength(6);
					instance.thirdColumn.Width = new GridLength(instance.PartWidth);
					instance.thumbControl.Visibility = Visibility.Visible;
					instance.IsHitTestVisible = true;
				}
			}
		}

		public static readonly DependencyProperty OffTextProperty =
			DependencyProperty.Register("OffText", typeof(string), typeof(ToggleSwitch),
				new UIPropertyMetadata("OFF"));
		public string OffText {
			get { return (string)this.GetValue(OffTextProperty); }
			set { this.SetValue(OffTextProperty, value); }
		}

		public static readonly DependencyProperty OnTextProperty =
			DependencyProperty.Register("OnText", typeof(string), typeof(ToggleSwitch),
				new UIPropertyMetadata("ON"));
		public string OnText {
			get { return (string)this.GetValue(OnTextProperty); }
			set { this.SetValue(OnTextProperty, value); }
		}

		public static readonly DependencyProperty IsToggledProperty =
			DependencyProperty.Register("IsToggled", typeof(bool), typeof(ToggleSwitch),
				new FrameworkPropertyMetadata(false, OnIsToggledChanged, CoerceIsToggled));
		public bool IsToggled {
			get { return (bool)this.GetValue(IsToggledProperty); }
			set { this.SetValue(IsToggledProperty, value); }
		}

		/// <summary>
		/// While IsStaticReadWrite is true, any attempt to set true yields false; false, and every
		/// value while not static, passes through unchanged.
		/// </summary>
		static object CoerceIsToggled(DependencyObject sender, object baseValue)
		{
			var ts = sender as ToggleSwitch;
			if (ts != null) {
				if (baseValue as bool? == true && ts.IsStaticReadWrite)
					return false;
			}

			return baseValue;
		}

		static void OnIsToggledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var instance = sender as ToggleSwitch;
			if (instance != null) {
				var value = (bool)e.NewValue;
				var oldValue = (bool)e.OldValue;
				instance.OnIsToggledChanged(value, oldValue);
			}
		}
		/// <summary>
		/// Always jumps without animation. When an animated slide later assigns the same value
		/// IsToggled already has, this callback does not run.
		/// </summary>
		void OnIsToggledChanged(bool newValue, bool oldValue)
		{
			if (newValue) {
				this.SlideToOn(false);
			}
			else {
				this.SlideToOff(false);
			}
		}

		/// <summary>
		/// Drag offset mirrored into the grid's left margin, kept between -PartWidth and 0.
		/// </summary>
		double x;

		void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Clamped after each step, e.g. PartWidth 87, x -80 and a change of -20 gives -100,
			// which becomes -87.
			x += e.HorizontalChange;
			if (x < -this.PartWidth) {
				x = -this.PartWidth;
			}
			if (x > 0) {
				x = 0;
			}
			this.mainGrid.Margin = new Thickness(x, 0, 0, 0);
		}
		/// <summary>
		/// Starts the offset from the end that IsToggled names, not from the grid's current margin.
		/// </summary>
		void Thumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			if (this.IsToggled) {
				x = 0;
			}
			else {
				x = -this.PartWidth;
			}
		}
		/// <summary>
		/// Settles at the nearer end: with PartWidth 87 the midpoint is -43.5, so x = -50 slides
		/// off and x = -30 slides on.
		/// </summary>
		void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			if (x <= -this.PartWidth / 2) {
				this.SlideToOff(true);
			}
			if (x >= -this.PartWidth / 2) {
				this.SlideToOn(true);
			}
		}

		/// <summary>
		/// Clicking the visible on part switches off, and clicking the off part switches on, so a
		/// click on either label flips the state.
		/// </summary>
		void onBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.SlideToOff(true);
		}

		void offBorder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.SlideToOn(true);
		}

		void SlideToOn(bool isAnimate)
		{
			if (isAnimate) {
				// IsToggled is assigned only inside the callback handed to Begin, so the property
				// changes when that callback runs, not when the slide is requested.
				this.mainGrid.CreateAnimationList(this).EasingMarginSlideTo(TimeSpan.FromMilliseconds(200),
						0, null, null, null, new CircleEase())
					.Begin((s, e) => {
						this.IsToggled = true;
					});
			}
			else {
				this.mainGrid.Margin = new Thickness(0);
			}
		}
		void SlideToOff(bool isAnimate)
		{
			if (isAnimate) {
				this.mainGrid.CreateAnimationList(this).EasingMarginSlideTo(TimeSpan.FromMilliseconds(200),
						-this.PartWidth, null, null, null, new CircleEase())
					.Begin((s, e) => {
						this.IsToggled = false;
					});
			}
			else {
				// Only the left margin moves; the other three sides stay 0.
				this.mainGrid.Margin = new Thickness(-this.PartWidth, 0, 0, 0);
			}
		}
	}
}
