/*
 * One-way callbacks telling subscribers when post-processing of a PostProcessedFile starts and
 * when it finishes, with a bool result on finish.
 */
using System.ServiceModel;
using ActivationClient;

namespace MelreDex.WCFServices.DriveMessagesService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IDriveMessagesEventsSubscriber")]
	public interface IDriveMessagesEventsSubscriber
	{
		[OperationContract(IsOneWay = true, Name = "OnPostProcessingFinished")]
		void OnPostProcessingFinished(PostProcessedFile file, bool result);

		[OperationContract(IsOneWay = true, Name = "OnPostProcessingStarted")]
		void OnPostProcessingStarted(PostProcessedFile file);
	}
}
