using Common.Core.ConverterPrimitives;

namespace PhoneStick.Localization
{
	/// <summary>
	/// Fixed English size unit texts exposed through one shared Current instance, so bindings can
	/// reach them through a static path.
	/// </summary>
	public sealed class PhoneStickLocalizedResources : IBytesCountUnits
	{
		private static PhoneStickLocalizedResources current = new PhoneStickLocalizedResources();
		public static PhoneStickLocalizedResources Current
		{
			get { return current; }
		}

		public string Gb
		{
			get { return "GB"; }
		}
		public string GbFull
		{
			get { return "Gigabyte"; }
		}

		public string Mb
		{
			get { return "MB"; }
		}
		public string MbFull
		{
			get { return "Megabyte"; }
		}

		public string Kb
		{
			get { return "KB"; }
		}
		public string KbFull
		{
			get { return "Kilobyte"; }
		}

		public string B
		{
			get { return "B"; }
		}
		public string BFull
		{
			get { return "Byte"; }
		}

		/// <summary>
		/// The zero-size text uses kilobytes, not bytes.
		/// </summary>
		public string ZeroBytesCount
		{
			get { return "0KB"; }
		}
		public string ZeroBytesCountFull
		{
			get { return "0 Kilobyte"; }
		}

		/// <summary>
		/// The Activation tab's trial texts: {0} is what is left to transfer, {1} the trial's total.
		/// </summary>
		public string actvtn_block1_lblFormat
		{
			get { return "Your free trial lets you transfer {0} more of {1}."; }
		}
		public string actvtn_block1_lblFormat_NoTrial
		{
			get { return "Your free trial transfers are used up."; }
		}
		public string actvtn_likePhoneStick_LblFormat
		{
			get { return "Like PhoneStick? Buy a licence to transfer without a limit."; }
		}
		public string actvtn_likePhoneStick_LblFormat_NoTrial
		{
			get { return "Buy a licence to keep transferring files."; }
		}

		/// <summary>
		/// The autoplay selector's texts: {0} is the device name, {1} the program name.
		/// </summary>
		public string SelectMountPoint_DiscTitle
		{
			get { return "How should {1} show {0}?"; }
		}
		public string SelectMountPoint_Title
		{
			get { return "{0} - {1}"; }
		}
		public string SelectMountPoint_MountButton
		{
			get { return "Mount"; }
		}

		/// <summary>
		/// The Devices tab's transfer texts: {0} is a size.
		/// </summary>
		public string YouCanTransfeAboutFull
		{
			get { return "You can transfer about {0} more."; }
		}
		public string YouCanNotTransfeFull
		{
			get { return "You cannot transfer more data."; }
		}
		public string YouTotalTransfer
		{
			get { return "You have transferred {0}."; }
		}

		/// <summary>
		/// The size bar's labels: {0} is the free space or the capacity in gigabytes, or the
		/// formatted USB size.
		/// </summary>
		public string SpaceControlLabelFreeFormat
		{
			get { return "{0:0.0} GB free"; }
		}
		public string SpaceControlLabelFreeUnknown
		{
			get { return "Free space unknown"; }
		}
		public string SpaceControlLabelCapacityFormat
		{
			get { return "Capacity {0:0.0} GB"; }
		}
		public string SpaceControlLabelCapacityUnknown
		{
			get { return "Capacity unknown"; }
		}
		public string SpaceControlLabelUsbFormat
		{
			get { return "USB {0}"; }
		}
		public string SpaceControlLabelUsbEmpty
		{
			get { return "USB empty"; }
		}
		public string SpaceControlLabelUsbUnknown
		{
			get { return "USB unknown"; }
		}
	}
}
