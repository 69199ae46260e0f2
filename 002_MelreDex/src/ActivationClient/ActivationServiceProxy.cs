/*
 * A WCF duplex client for the activation service, where each method forwards its arguments
 * unchanged over the channel that DuplexClientBase manages and returns the service's reply as is.
 * Messages the service sends back are dispatched to the callback object held in the
 * InstanceContext. Subscribing and unsubscribing both take a subscriber id string.
 */
namespace ActivationClient {
    using ServiceModel = global::System.ServiceModel;
    
    
    public class ActivationServiceProxy : ServiceModel::DuplexClientBase<MelreDex.WCFServices.ActivationService.IActivationService>, MelreDex.WCFServices.ActivationService.IActivationService {
        
        /// <summary>
        /// Wraps the subscriber in a new InstanceContext so it receives the service's callback
        /// messages, then defers to the constructor below.
        /// </summary>
        public ActivationServiceProxy(MelreDex.WCFServices.ActivationService.IActivationServiceChangesSubscriber subscriber, ServiceModel::Channels.Binding binding, ServiceModel::EndpointAddress remoteAddress) : 
                this(new ServiceModel::InstanceContext(subscriber), binding, remoteAddress) {
        }
        
        public ActivationServiceProxy(ServiceModel::InstanceContext callbackInstance, ServiceModel::Channels.Binding binding, ServiceModel::EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public bool SubscribeToActivationChanges(string subscriberId) {
            return base.Channel.SubscribeToActivationChanges(subscriberId);
        }
        
        public void UnsubscribeFromActivationChanges(string subscriberId) {
            base.Channel.UnsubscribeFromActivationChanges(subscriberId);
        }
        
        public bool GetIsActivated() {
            return base.Channel.GetIsActivated();
        }
        
        public string GetLicenseType() {
            return base.Channel.GetLicenseType();
        }
        
        public string GetLicenseExpirationVersion() {
            return base.Channel.GetLicenseExpirationVersion();
        }
        
        public string GetLicenseExpirationDate() {
            return base.Channel.GetLicenseExpirationDate();
        }
        
        /// <summary>
        /// This call returns nothing, so the caller gets no activation status from it.
        /// </summary>
        public void Activate(string actNumber, string email) {
            base.Channel.Activate(actNumber, email);
        }
        
        public string GetShorUserName() {
            return base.Channel.GetShorUserName();
        }
    }
}
