using System;
using System.ServiceModel;
using Common.Core.WCFHelpers;
using MelreDex.WCFServices;

namespace App
{
    public class PipeServiceDescriptor : Common.Core.WCFHelpers.WCFHostParametersBase
    {
        private static PipeServiceDescriptor loggingHost;
        private static PipeServiceDescriptor errorReportingHost;
        private static PipeServiceDescriptor trackHost;
        private static PipeServiceDescriptor psDataHost;
        private static PipeServiceDescriptor activationHost;
        private static PipeServiceDescriptor dataSizesHost;
        private static PipeServiceDescriptor psSettingsHost;
        private static PipeServiceDescriptor updateHost;
        private static PipeServiceDescriptor lifetimeHost;
        private static PipeServiceDescriptor driveMessagesHost;
        static PipeServiceDescriptor()
        {
        }

        // Logging service
        public static PipeServiceDescriptor CreateLoggingHost()
        {
            if (loggingHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(1);

                var loggingService = new LoggingServiceHost(Common.WinInterop.ManagedProgram.ProgramBase.Current.CurrentLogger as DispatchedFileLogger);
                var oCLoggingServiceSingleton = new PipeServiceDescriptor();
                oCLoggingServiceSingleton.HostBinding = nB;
                oCLoggingServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetLoggingServiceUri();
                oCLoggingServiceSingleton.ContractType = typeof(MelreDex.WCFServices.LoggingService.ILoggingService);
                oCLoggingServiceSingleton.ServiceType = typeof(LoggingServiceHost);
                oCLoggingServiceSingleton.ServiceSingletonInstance = loggingService;

                loggingHost = oCLoggingServiceSingleton;
            }

            return loggingHost;
        }

        // Error reporting service
        public static PipeServiceDescriptor CreateErrorReportingHost()
        {
            if (errorReportingHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(1);

                errorReportingHost = new PipeServiceDescriptor();
                errorReportingHost.HostBinding = nB;
                errorReportingHost.AssociatedWCFUri = WcfUriProvider.GetErrorReportingServiceUri();
                errorReportingHost.ContractType = typeof(MelreDex.WCFServices.ErrorReporting.IErrorReportingService);
                errorReportingHost.ServiceType =
                    typeof(
                        ErrorReportingService)
                    ;
            }

            return errorReportingHost;
        }

        // Track service
        public static PipeServiceDescriptor CreateTrackHost()
        {
            if (trackHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(1);

                PipeServiceDescriptor oCErrorReportingServiceSingleton = new PipeServiceDescriptor();
                oCErrorReportingServiceSingleton.HostBinding = nB;
                oCErrorReportingServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetTrackServiceUri();
                oCErrorReportingServiceSingleton.ContractType = typeof(MelreDex.WCFServices.TrackService.ITrackService);
                oCErrorReportingServiceSingleton.ServiceType =
                    typeof(TrackReporter)
                    ;
                oCErrorReportingServiceSingleton.ServiceSingletonInstance = TrackReporter.Instance;

                trackHost = oCErrorReportingServiceSingleton;
            }

            return trackHost;
        }

        // PSData service
        public static PipeServiceDescriptor CreatePsDataHost()
        {
            if (psDataHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                var oCPSDataServiceSingleton = new PipeServiceDescriptor();
                oCPSDataServiceSingleton.HostBinding = nB;
                oCPSDataServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetPsDataServiceUri();
                oCPSDataServiceSingleton.ContractType = typeof(MelreDex.WCFServices.PSDataService.IPSDataService);
                oCPSDataServiceSingleton.ServiceType =
                    typeof(DeviceDataService)
                    ;

                oCPSDataServiceSingleton.ServiceSingletonInstance = DeviceDataService.Instance;

                psDataHost = oCPSDataServiceSingleton;
            }

            return psDataHost;
        }

        // Activation service
        public static PipeServiceDescriptor CreateActivationHost()
        {
            if (activationHost == null)
            {
                // Activation and update run privileged work for their callers, so their pipes authenticate
                // the caller and sign and encrypt the messages (the clients use the same binding).
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                PipeServiceDescriptor oCErrorReportingServiceSingleton = new PipeServiceDescriptor();
                oCErrorReportingServiceSingleton.HostBinding = nB;
                oCErrorReportingServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetActivationServiceUri();
                oCErrorReportingServiceSingleton.ContractType = typeof(MelreDex.WCFServices.ActivationService.IActivationService);
                oCErrorReportingServiceSingleton.ServiceType =
                    typeof(ActivationHandler)
                    ;
                oCErrorReportingServiceSingleton.ServiceSingletonInstance = new ActivationHandler();

                activationHost = oCErrorReportingServiceSingleton;
            }

            return activationHost;
        }

        // Data sizes service
        public static PipeServiceDescriptor CreateDataSizesHost()
        {
            if (dataSizesHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                PipeServiceDescriptor oCErrorReportingServiceSingleton = new PipeServiceDescriptor();
                oCErrorReportingServiceSingleton.HostBinding = nB;
                oCErrorReportingServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetDataSizesServiceUri();
                oCErrorReportingServiceSingleton.ContractType = typeof(MelreDex.WCFServices.DataSizesService.IDataSizesService);
                oCErrorReportingServiceSingleton.ServiceType =
                    typeof(DataSizesHost)
                    ;
                oCErrorReportingServiceSingleton.ServiceSingletonInstance = new DataSizesHost();

                dataSizesHost = oCErrorReportingServiceSingleton;
            }

            return dataSizesHost;
        }

        // Phone settings service
        public static PipeServiceDescriptor CreatePsSettingsHost()
        {
            if (psSettingsHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                PipeServiceDescriptor oCErrorReportingServiceSingleton = new PipeServiceDescriptor();
                oCErrorReportingServiceSingleton.HostBinding = nB;
                oCErrorReportingServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetPsSettingsServiceUri();
                oCErrorReportingServiceSingleton.ContractType = typeof(MelreDex.WCFServices.PSSettingsService.IPSSettingsService);
                oCErrorReportingServiceSingleton.ServiceType =
                    typeof(PSSettingsServiceHost)
                    ;
                oCErrorReportingServiceSingleton.ServiceSingletonInstance = new PSSettingsServiceHost();

                psSettingsHost = oCErrorReportingServiceSingleton;
            }

            return psSettingsHost;
        }

        // Update service
        public static PipeServiceDescriptor CreateUpdateHost()
        {
            if (updateHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                var oCUpdateServiceSingleton = new PipeServiceDescriptor();
                oCUpdateServiceSingleton.HostBinding = nB;
                oCUpdateServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetUpdateServiceUri();
                oCUpdateServiceSingleton.ContractType = typeof(MelreDex.WCFServices.UpdateService.IUpdateService);
                oCUpdateServiceSingleton.ServiceType =
                    typeof(UpdateServiceHost)
                    ;
                oCUpdateServiceSingleton.ServiceSingletonInstance = UpdateServiceHost.Instance;

                updateHost = oCUpdateServiceSingleton;
            }

            return updateHost;
        }


        // Lifetime service
        public static PipeServiceDescriptor CreateLifetimeHost()
        {
            if (lifetimeHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                PipeServiceDescriptor oCErrorReportingServiceSingleton = new PipeServiceDescriptor();
                oCErrorReportingServiceSingleton.HostBinding = nB;
                oCErrorReportingServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetLifetimeServiceUri();
                oCErrorReportingServiceSingleton.ContractType = typeof(MelreDex.WCFServices.LifetimeService.ILifetimeService);
                oCErrorReportingServiceSingleton.ServiceType =
                    typeof(LifetimeService2)
                    ;
                oCErrorReportingServiceSingleton.ServiceSingletonInstance = LifetimeService2.Instance;

                lifetimeHost = oCErrorReportingServiceSingleton;
            }

            return lifetimeHost;
        }

        // Drive Messages Service
        public static PipeServiceDescriptor CreateDriveMessagesHost()
        {
            if (driveMessagesHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                PipeServiceDescriptor oCDriveMessagesServiceSingleton = new PipeServiceDescriptor();
                oCDriveMessagesServiceSingleton.HostBinding = nB;
                oCDriveMessagesServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetDriveMessagesServiceUri();
                oCDriveMessagesServiceSingleton.ContractType = typeof(MelreDex.WCFServices.DriveMessagesService.IDriveMessagesService);
                oCDriveMessagesServiceSingleton.ServiceType =
                    typeof(DriveMessagesService2)
                    ;

                driveMessagesHost = oCDriveMessagesServiceSingleton;
            }

            return driveMessagesHost;
        }

    }
}
