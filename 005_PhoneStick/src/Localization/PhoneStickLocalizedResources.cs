namespace PhoneStick.Localization
{
	/// <summary>
	/// Fixed English size unit texts exposed through one shared Current instance, so bindings can
	/// reach them through a static path.
	/// </summary>
	public sealed partial class PhoneStickLocalizedResources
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
	}
}
