// Stand-in for the maker's framework: what a WCF service host is made of (binding, address,
// contract, service type or single instance); OpenHost opens a host from it.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Common.Core.WCFHelpers
{
    public class WCFHostParametersBase
    {
        public Binding HostBinding { get; set; }
        public Uri AssociatedWCFUri { get; set; }
        public Type ContractType { get; set; }
        public Type ServiceType { get; set; }
        public object ServiceSingletonInstance { get; set; }

        /// <summary>Opens a host with one endpoint; with a single instance, that instance serves every call.</summary>
        public ServiceHost OpenHost()
        {
            ServiceHost host;
            if (ServiceSingletonInstance != null)
            {
                host = new ServiceHost(ServiceSingletonInstance);
                host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            }
            else
            {
                host = new ServiceHost(ServiceType);
            }
            host.AddServiceEndpoint(ContractType, HostBinding, AssociatedWCFUri);
            host.Open();
            return host;
        }
    }
}
