/*
 * Callbacks pushed to data size subscribers, all one-way, so the service does not wait for the
 * client to handle them. Device-specific updates carry the udid, while the transferred count has
 * none.
 */
using System.ServiceModel;
using ActivationClient;

namespace MelreDex.WCFServices.DataSizesService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IDataSizesServiceChangesSubscriber")]
	public interface IDataSizesServiceChangesSubscriber
	{
		[OperationContract(IsOneWay = true, Name = "OnTransferredBytesCountChanged")]
		void OnTransferredBytesCountChanged(DataSize newValue);

		[OperationContract(IsOneWay = true, Name = "OnUsedSpaceChanged")]
		void OnUsedSpaceChanged(string udid, DataSize newValue);

		[OperationContract(IsOneWay = true, Name = "OnUsbStickSizeChanged")]
		void OnUsbStickSizeChanged(string udid, ulong newValue);

		/// <summary>
		/// The required byte count is a uint, so it tops out at 4,294,967,295 bytes, about 4 GiB.
		/// </summary>
		[OperationContract(IsOneWay = true, Name = "OnSpaceReservationRestricted")]
		void OnSpaceReservationRestricted(uint requiredBytesCount);
	}
}
