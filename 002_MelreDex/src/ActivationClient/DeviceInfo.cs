using System.Runtime.Serialization;
using MelreDex.Data;

namespace ActivationClient
{
	/// <summary>
	/// One stored device as the service reports it.
	/// </summary>
	[DataContract]
	public class DeviceInfo
	{
		[DataMember]
		public string Udid { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public DeviceModelType ModelType { get; set; }

		[DataMember]
		public DriveFlags Flags { get; set; }

		[DataMember]
		public bool IsWiFiAvailable { get; set; }

		[DataMember]
		public bool IsTrusted { get; set; }

		/// <summary>
		/// Connected over USB or Wi-Fi, as the flags say.
		/// </summary>
		public bool IsConnected
		{
			get { return IsConnectedState(Flags); }
		}

		public static bool IsConnectedState(DriveFlags flags)
		{
			return (flags & (DriveFlags.Usb | DriveFlags.WiFi)) != DriveFlags.None;
		}

		public bool HasConnectionFlag(DriveFlags flag)
		{
			return HasConnectionFlag(Flags, flag);
		}

		/// <summary>
		/// True when the state holds any of the given flags.
		/// </summary>
		public static bool HasConnectionFlag(DriveFlags state, DriveFlags flag)
		{
			return (state & flag) != DriveFlags.None;
		}
	}
}
