/*
 * Duplex contract for data size figures: clients subscribe with an id to get
 * IDataSizesServiceChangesSubscriber callbacks, and can query the overall transferred byte count,
 * or space usage and USB stick size for one device identified by udid.
 */
using System.ServiceModel;
using ActivationClient;

namespace MelreDex.WCFServices.DataSizesService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IDataSizesService", CallbackContract = typeof(IDataSizesServiceChangesSubscriber))]
	public interface IDataSizesService
	{
		[OperationContract(Name = "SubscribeToDataSizesChanges")]
		bool SubscribeToDataSizesChanges(string subscriberId);

		[OperationContract(Name = "UnsubscribeFromDataSizesChanges")]
		void UnsubscribeFromDataSizesChanges(string subscriberId);

		[OperationContract(Name = "GetTransferredBytesCount")]
		DataSize GetTransferredBytesCount();

		[OperationContract(Name = "GetSpaceUsage")]
		DataSize GetSpaceUsage(string udid);

		/// <summary>
		/// Returns long here, while the matching callback reports ulong.
		/// </summary>
		[OperationContract(Name = "GetUsbStickSize")]
		long GetUsbStickSize(string udid);
	}
}
