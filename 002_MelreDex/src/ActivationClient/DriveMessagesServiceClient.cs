/*
 * Acts as a WCF duplex client: each method forwards its call unchanged to the remote service
 * through the base class's Channel, while the callback object given at construction receives the
 * calls the service sends back.
 */
namespace ActivationClient {

public class DriveMessagesServiceClient : System.ServiceModel.DuplexClientBase<MelreDex.WCFServices.DriveMessagesService.IDriveMessagesService>, MelreDex.WCFServices.DriveMessagesService.IDriveMessagesService {

	/// <summary>
	/// Wraps the subscriber in a new InstanceContext, so service callbacks are dispatched to it.
	/// </summary>
	public DriveMessagesServiceClient(MelreDex.WCFServices.DriveMessagesService.IDriveMessagesEventsSubscriber callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
			base(new System.ServiceModel.InstanceContext(callbackInstance), binding, remoteAddress) {
	}

	public DriveMessagesServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
			base(callbackInstance, binding, remoteAddress) {
	}

	public bool SubscribeToDriveMessagesEvents(string subscriberId) {
		return base.Channel.SubscribeToDriveMessagesEvents(subscriberId);
	}

	public void UnsubscribeFromDriveMessagesEvents(string subscriberId) {
		base.Channel.UnsubscribeFromDriveMessagesEvents(subscriberId);
	}

	public PostProcessedFile[] GetPostProcessingFiles() {
		return base.Channel.GetPostProcessingFiles();
	}

	/// <summary>
	/// Passes the process id to the service and returns the service's bool reply unchanged.
	/// </summary>
	public bool ReportSubscriberExiting(int processId) {
		return base.Channel.ReportSubscriberExiting(processId);
	}
}
}
