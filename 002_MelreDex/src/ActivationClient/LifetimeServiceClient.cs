/*
 * A WCF duplex client proxy for the lifetime service: both constructors end in DuplexClientBase
 * with a callback InstanceContext, and each service operation simply forwards to the base Channel,
 * so callbacks arrive on the context's object.
 */
namespace ActivationClient
{
    /// <summary>
    /// Represents the connection to the duplex service at runtime.
    /// </summary>
    public class LifetimeServiceClient : System.ServiceModel.DuplexClientBase<MelreDex.WCFServices.LifetimeService.ILifetimeService>, MelreDex.WCFServices.LifetimeService.ILifetimeService
    {
        /// <summary>
        /// Wraps the subscriber in a new InstanceContext so service callbacks reach it, then defers
        /// to the InstanceContext overload.
        /// </summary>
        public LifetimeServiceClient(MelreDex.WCFServices.LifetimeService.ILifetimeEventsSubscriber subscriber, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                this(new System.ServiceModel.InstanceContext(subscriber), binding, remoteAddress)
        {
        }
        
        public LifetimeServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress)
        {
        }
        
        public bool SubscribeToLifetimeEvents(string subscriberId)
        {
            // Returns the service's boolean reply unchanged.
            return base.Channel.SubscribeToLifetimeEvents(subscriberId);
        }
        
        public void UnsubscribeFromLifetimeEvents(string subscriberId)
        {
            // One-way from the caller's view: no result is returned.
            base.Channel.UnsubscribeFromLifetimeEvents(subscriberId);
        }
    }
}
