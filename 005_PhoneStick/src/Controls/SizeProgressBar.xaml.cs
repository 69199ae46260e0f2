namespace PhoneStick.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Animation;
	using Common.Core;
		using Common.UI;
	using Common.UI.Animations;
	using Common.UI.Animations.Easing;

	/// <summary>
	/// Progress bar that shows usage storage on device
	/// </summary>
	public sealed partial class SizeProgressBar : UserControl
	{
		/// <summary>
		/// DependencyProperty for TotalSpace variable
		/// </summary>
		public static readonly DependencyProperty TotalSpaceProperty = DependencyProperty.Register("TotalSpace", typeof(ulong), typeof(SizeProgressBar), new UIPropertyMetadata((ulong)0));

		/// <summary>
		/// DependencyProperty for FreeSpace variable
		/// </summary>
		public static readonly DependencyProperty FreeSpaceProperty = DependencyProperty.Register("FreeSpace", typeof(ulong), typeof(SizeProgressBar), new UIPropertyMetadata((ulong)0));

		/// <summary>
		/// DependencyProperty for PhoneStickSpace variable
		/// </summary>
		public static readonly DependencyProperty PhoneStickSpaceProperty = DependencyProperty.Register("PhoneStickSpace", typeof(ulong), typeof(SizeProgressBar), new UIPropertyMetadata((ulong)0));

		private PinnedToElementTimelineList anim;

		/// <summary>
		/// Instantiates a new SizeProgressBar object
		/// </summary>
		public SizeProgressBar()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets total capacity of device
		/// </summary>
		public ulong TotalSpace
		{
			get
			{
				return (ulong)GetValue(TotalSpaceProperty);
			}

			set
			{
				SetValue(TotalSpaceProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets free to use space
		/// </summary>
		public ulong FreeSpace
		{
			get
			{
				return (ulong)GetValue(FreeSpaceProperty);
			}

			set
			{
				SetValue(FreeSpaceProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets how much space occupied by files that placed by PhoneStick
		/// </summary>
		public ulong PhoneStickSpace
		{
			get
			{
				return (ulong)GetValue(PhoneStickSpaceProperty);
			}

			set
			{
				SetValue(PhoneStickSpaceProperty, value);
			}
		}
		/// <summary>
		/// Occurs when mouse enter progress bar, shows or hides space hint
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">MouseEventArgs</param>
		private void sizeElement_MouseEnter(object sender, MouseEventArgs e)
		{
			this.hint.Visibility = Visibility.Visible;
			// A fresh animation list is built on each hover, pinned to this control, for the hint
			// only.
			this.anim = hint.CreateAnimationList(this);
			// FillBehavior.Stop drops the animated opacity when the fade ends, so the hint rests
			// at its own opacity afterwards.
			anim.EasingFadeIn(300, new Common.UI.Animations.Easing.CubicEase(), FillBehavior.Stop).Begin();
		}
		/// <summary>
		/// Occurs when mouse leave progress bar, shows or hides space hint
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">MouseEventArgs</param>
		private void sizeElement_MouseLeave(object sender, MouseEventArgs e)
		{
			this.anim = hint.CreateAnimationList(this);
			// The hint is collapsed only after the fade-out completes, so it stays hit-testable
			// while fading.
			anim.EasingFadeOut(300, new Common.UI.Animations.Easing.CubicEase(), FillBehavior.Stop).Begin(new EventHandler(delegate
			{
				this.hint.Visibility = Visibility.Collapsed;
			}));
		}
	}
}
