namespace PhoneStick.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using Common.Core;
		using Common.UI;
	using PhoneStick.Localization;
	using PhoneStick.Presenters;

	/// <summary>
	/// Status indicator of device pane on left form edge, showed whether device is connected or disconnected
	/// </summary>
	public sealed partial class StatusSensor : UserControl
	{
		/// <summary>
		/// DependencyProperty for SensorStatus variable
		/// </summary>
		public static readonly DependencyProperty SensorStatusProperty = DependencyProperty.Register("SensorStatus", typeof(DeviceStatus), typeof(StatusSensor), new UIPropertyMetadata(DeviceStatus.NotConnected));

		/// <summary>
		/// DependencyProperty for IconColor variable
		/// </summary>
		public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register("IconColor", typeof(Brush), typeof(StatusSensor), new UIPropertyMetadata(null));

		/// <summary>
		/// DependencyProperty for CanWakeup variable
		/// </summary>
		public static readonly DependencyProperty CanWakeupProperty = DependencyProperty.Register("CanWakeup", typeof(bool), typeof(StatusSensor), new UIPropertyMetadata(false));

		/// <summary>
		/// DependencyProperty for IsUSBConnected variable
		/// </summary>
		public static readonly DependencyProperty IsUSBConnectedProperty = DependencyProperty.Register("IsUSBConnected", typeof(bool), typeof(StatusSensor), new UIPropertyMetadata(false));

		/// <summary>
		/// DependencyProperty for IsWifiEnabled variable
		/// </summary>
		public static readonly DependencyProperty IsWifiEnabledProperty = DependencyProperty.Register("IsWifiEnabled", typeof(bool), typeof(StatusSensor), new UIPropertyMetadata(false));

		/// <summary>
		/// DependencyProperty for IsSelected vairable
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(StatusSensor), new UIPropertyMetadata(false));

		/// <summary>
		/// Instantiates a new StatusSensor object
		/// </summary>
		public StatusSensor()
		{
			// This control only carries the state properties below. The markup here adds no
			// content, so they are used by bindings or styles outside it.
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets status of the device
		/// </summary>
		public DeviceStatus SensorStatus
		{
			get
			{
				return (DeviceStatus)GetValue(SensorStatusProperty);
			}

			set
			{
				SetValue(SensorStatusProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets icon color
		/// </summary>
		public Brush IconColor
		{
			get
			{
				return (Brush)GetValue(IconColorProperty);
			}

			set
			{
				SetValue(IconColorProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets whether phone can be wake up
		/// </summary>
		public bool CanWakeup
		{
			get
			{
				return (bool)GetValue(CanWakeupProperty);
			}

			set
			{
				SetValue(CanWakeupProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets whether device is connected to USB
		/// </summary>
		public bool IsUSBConnected
		{
			get
			{
				return (bool)GetValue(IsUSBConnectedProperty);
			}

			set
			{
				SetValue(IsUSBConnectedProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets whether this device is WiFi
		/// </summary>
		public bool IsWifiEnabled
		{
			get
			{
				return (bool)GetValue(IsWifiEnabledProperty);
			}

			set
			{
				SetValue(IsWifiEnabledProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets IsSelected variable
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return (bool)GetValue(IsSelectedProperty);
			}

			set
			{
				SetValue(IsSelectedProperty, value);
			}
		}
	}
}
