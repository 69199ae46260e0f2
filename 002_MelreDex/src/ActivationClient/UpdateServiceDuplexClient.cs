/*
 * Acts as a WCF duplex proxy for the update service: each method forwards its call unchanged
 * through the base class's Channel, while the InstanceContext passed to the constructor receives
 * the service's callbacks. Both constructors end in the DuplexClientBase constructor. Subscribing
 * and unsubscribing take a subscriber id; the other calls query update state or start an install.
 */
namespace ActivationClient
{
    public class UpdateServiceDuplexClient : System.ServiceModel.DuplexClientBase<MelreDex.WCFServices.UpdateService.IUpdateService>, MelreDex.WCFServices.UpdateService.IUpdateService {
        /// <summary>
        /// Wraps the subscriber in a new InstanceContext so that callbacks from the service reach
        /// that object.
        /// </summary>
        public UpdateServiceDuplexClient(MelreDex.WCFServices.UpdateService.IUpdateServiceEventsSubscriber callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                this(new System.ServiceModel.InstanceContext(callbackInstance), binding, remoteAddress) {
        }
        
        public UpdateServiceDuplexClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
    
        /// <summary>
        /// Returns the service's bool reply as it arrives, without checking it.
        /// </summary>
        public bool SubscribeToUpdateEvents(string subscriberId) {
            return base.Channel.SubscribeToUpdateEvents(subscriberId);
        }
        
        public void UnsubscribeFromUpdateEvents(string subscriberId) {
            base.Channel.UnsubscribeFromUpdateEvents(subscriberId);
        }
        
        public bool GetIsUpdateAvailable() {
            return base.Channel.GetIsUpdateAvailable();
        }
        
        public System.Version GetUpdateVersion() {
            return base.Channel.GetUpdateVersion();
        }
        
        /// <summary>
        /// The check time comes back as a string, exactly as the service sends it.
        /// </summary>
        public string GetLastUpdateCheckTime() {
            return base.Channel.GetLastUpdateCheckTime();
        }
        
        public void InstallUpdate() {
            base.Channel.InstallUpdate();
        }
    }
}
