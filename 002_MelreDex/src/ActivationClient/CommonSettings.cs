namespace ActivationClient
{
    using System;
    using System.ServiceModel;
    using MelreDex.WCFServices;
    using MelreDex.WCFServices.ActivationService;

    /// <summary>
    /// The clients' view of the service's licence: connects to the activation service over the
    /// named pipe the service hosts it on, subscribes to its changes and passes them on.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class CommonSettings : IActivationServiceChangesSubscriber
    {
        private static readonly CommonSettings instance = new CommonSettings();
        private readonly ActivationServiceProxy proxy;
        private readonly bool initialized;

        private CommonSettings()
        {
            try
            {
                proxy = new ActivationServiceProxy(this, new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(WcfUriProvider.GetActivationServiceUri()));
                proxy.Open();
                initialized = proxy.SubscribeToActivationChanges(Guid.NewGuid().ToString());
            }
            catch (Exception)
            {
                initialized = false;
            }
        }

        public static CommonSettings Instance
        {
            get { return instance; }
        }

        public event Common.Core.Action<bool, string, string, string> LicenseInfoChanged;

        public event Common.Core.Action<int> ActivationErrorOccurred;

        public bool IsInitialized()
        {
            return initialized;
        }

        public bool IsActivated()
        {
            return proxy.GetIsActivated();
        }

        public string GetLicenseType()
        {
            return proxy.GetLicenseType();
        }

        public string GetShortUserName()
        {
            return proxy.GetShorUserName();
        }

        public void Activate(string activationNumber, string email)
        {
            proxy.Activate(activationNumber, email);
        }

        void IActivationServiceChangesSubscriber.OnLicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
        {
            LicenseInfoChanged?.Invoke(isActivated, licenseType, licenseExpirationVersion, licenseExpirationDate);
        }

        void IActivationServiceChangesSubscriber.OnActivationErrorOccurred(int errorCode)
        {
            ActivationErrorOccurred?.Invoke(errorCode);
        }
    }
}
