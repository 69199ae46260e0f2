using System;
using System.ServiceModel;
using ActivationClient;
using MelreDex.WCFServices;
using MelreDex.WCFServices.DataSizesService;

namespace MelreDex.Mount.Service
{
	/// <summary>
	/// Client of the service's data sizes contract (IDataSizesService): device space, USB stick
	/// size and the transferred byte count; the service's changes are raised here as events, on
	/// the WCF thread.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public sealed class MountServiceClient : DuplexServiceClient<IDataSizesService>, IDataSizesServiceChangesSubscriber
	{
		private static readonly MountServiceClient current = new MountServiceClient();
		public static MountServiceClient Current
		{
			get { return current; }
		}

		private MountServiceClient()
		{
		}

		protected override Uri Address
		{
			get { return WcfUriProvider.GetDataSizesServiceUri(); }
		}

		protected override bool Subscribe(IDataSizesService service)
		{
			return service.SubscribeToDataSizesChanges(SubscriberId);
		}

		public event Action<DataSize> TransferredBytesCountChanged;
		public event Action<string, DataSize> UsedSpaceChanged;
		public event Action<string, ulong> UsbStickSizeChanged;
		public event Action<uint> SpaceReservationRestricted;

		public DataSize GetTransferredBytesCount()
		{
			return Call(service => service.GetTransferredBytesCount());
		}

		/// <summary>
		/// TransferredBytesOfSpaceReservation is the used space, BytesReservedForTransfer the free
		/// space; null when the service has no sizes for the device.
		/// </summary>
		public DataSize GetUsedSpace(string udid)
		{
			return Call(service => service.GetSpaceUsage(udid));
		}

		public long GetUsbStickSize(string udid)
		{
			return Call(service => service.GetUsbStickSize(udid));
		}

		void IDataSizesServiceChangesSubscriber.OnTransferredBytesCountChanged(DataSize newValue)
		{
			Raise(TransferredBytesCountChanged, newValue);
		}

		void IDataSizesServiceChangesSubscriber.OnUsedSpaceChanged(string udid, DataSize newValue)
		{
			Raise(UsedSpaceChanged, udid, newValue);
		}

		void IDataSizesServiceChangesSubscriber.OnUsbStickSizeChanged(string udid, ulong newValue)
		{
			Raise(UsbStickSizeChanged, udid, newValue);
		}

		void IDataSizesServiceChangesSubscriber.OnSpaceReservationRestricted(uint requiredBytesCount)
		{
			Raise(SpaceReservationRestricted, requiredBytesCount);
		}
	}
}
