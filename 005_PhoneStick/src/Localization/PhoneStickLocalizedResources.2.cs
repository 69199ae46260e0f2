using Common.Core.ConverterPrimitives;

namespace PhoneStick.Localization
{
	/// <summary>
	/// The unit texts serve the byte-count formatter; the transfer texts are the Devices tab's.
	/// </summary>
	public sealed partial class PhoneStickLocalizedResources : IBytesCountUnits
	{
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
	}
}
