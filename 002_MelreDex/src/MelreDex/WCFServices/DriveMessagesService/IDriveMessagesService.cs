/*
 * Duplex contract for drive post-processing messages: clients subscribe by id for
 * IDriveMessagesEventsSubscriber callbacks, fetch the current PostProcessedFile array, and report
 * by process id that a subscriber is exiting. Every operation here is request-reply.
 */
using System.ServiceModel;
using ActivationClient;

namespace MelreDex.WCFServices.DriveMessagesService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IDriveMessagesService", CallbackContract = typeof(IDriveMessagesEventsSubscriber))]
	public interface IDriveMessagesService
	{
		[OperationContract(Name = "SubscribeToDriveMessagesEvents")]
		bool SubscribeToDriveMessagesEvents(string subscriberId);

		[OperationContract(Name = "UnsubscribeFromDriveMessagesEvents")]
		void UnsubscribeFromDriveMessagesEvents(string subscriberId);

		[OperationContract(Name = "GetPostProcessingFiles")]
		PostProcessedFile[] GetPostProcessingFiles();

		[OperationContract(Name = "ReportSubscriberExiting")]
		bool ReportSubscriberExiting(int processId);
	}
}
