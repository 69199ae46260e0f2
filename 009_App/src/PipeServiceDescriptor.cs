/*
 * Builds and caches the named-pipe WCF host settings for ten services, one descriptor per service.
 * Each Create method checks its own static field. On the first call it builds a
 * NetNamedPipeBinding and fills in the inherited HostBinding, AssociatedWCFUri, ContractType and
 * ServiceType, attaches a service object for eight of the ten, then stores the descriptor so later
 * calls return that same object. All bindings share a 100-connection limit and maximum reader
 * quotas, but their security and timeouts differ. Nothing here opens a host; the descriptors only
 * carry settings.
 */
using System;
using System.ServiceModel;
using Common.Core.WCFHelpers;
using MelreDex.WCFServices;

namespace App
{
    /// <summary>
    /// Each instance describes one endpoint through the base-class properties; instances are only
    /// made inside the static Create methods, and each is kept in one of the static fields below.
    /// </summary>
    public class PipeServiceDescriptor : Common.Core.WCFHelpers.WCFHostParametersBase
    {
        /// <summary>
        /// One cache slot per service, all null until the matching Create method runs. A non-null
        /// field means that service's descriptor already exists, and its Create method will not
        /// build it again.
        /// </summary>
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
        /// <summary>
        /// The static constructor is empty, so the fields keep their default null until a Create
        /// method fills them.
        /// </summary>
        static PipeServiceDescriptor()
        {
        }

        // Logging service
        public static PipeServiceDescriptor CreateLoggingHost()
        {
            // The null check is what makes the method return one shared descriptor: the first call
            // builds it and later calls skip straight to the return.
            if (loggingHost == null)
            {
                // The security mode must match the client side of the pipe; a client using
                // Transport mode against this None binding would not be able to connect.
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                // Allows up to 100 concurrent connections on this endpoint; the same limit is used
                // by every host in this class.
                nB.MaxConnections = 100;
                // Max lifts the XML reader limits (string and array length, depth and similar) to
                // their largest values. The binding's overall MaxReceivedMessageSize is not
                // changed here, so that limit still applies.
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                // On the service side this is how long a session may stay idle before it is
                // closed. Logging, error reporting and track use one hour; the other services use
                // four hours and also set ten-minute close, send and open timeouts.
                nB.ReceiveTimeout = TimeSpan.FromHours(1);

                // The "as" cast yields null when the program's current logger is not a
                // DispatchedFileLogger, and in that case the service host is constructed with
                // null.
                var loggingService = new LoggingServiceHost(Common.WinInterop.ManagedProgram.ProgramBase.Current.CurrentLogger as DispatchedFileLogger);
                var oCLoggingServiceSingleton = new PipeServiceDescriptor();
                oCLoggingServiceSingleton.HostBinding = nB;
                oCLoggingServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetLoggingServiceUri();
                oCLoggingServiceSingleton.ContractType = typeof(MelreDex.WCFServices.LoggingService.ILoggingService);
                oCLoggingServiceSingleton.ServiceType = typeof(LoggingServiceHost);
                // The descriptor carries this already-built service object as well as its type, so
                // the host can be given that specific instance, which wraps the current logger.
                oCLoggingServiceSingleton.ServiceSingletonInstance = loggingService;

                // Assigned only after every property is set, so the cached field never holds a
                // half-built descriptor.
                loggingHost = oCLoggingServiceSingleton;
            }

            return loggingHost;
        }

        // Error reporting service
        public static PipeServiceDescriptor CreateErrorReportingHost()
        {
            // Same build-once pattern as the logging host, but with no service object attached.
            if (errorReportingHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(1);

                // Unlike the other methods, the new descriptor is stored in the static field
                // before its properties are filled in.
                errorReportingHost = new PipeServiceDescriptor();
                errorReportingHost.HostBinding = nB;
                errorReportingHost.AssociatedWCFUri = WcfUriProvider.GetErrorReportingServiceUri();
                errorReportingHost.ContractType = typeof(MelreDex.WCFServices.ErrorReporting.IErrorReportingService);
                // Only the type is supplied here; ServiceSingletonInstance is left unset, as it
                // also is for the drive messages host.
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
            // Built once, like the other hosts; a repeat call returns the cached descriptor with
            // its original binding.
            if (trackHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                nB.ReceiveTimeout = TimeSpan.FromHours(1);

                PipeServiceDescriptor oCTrackServiceSingleton = new PipeServiceDescriptor();
                oCTrackServiceSingleton.HostBinding = nB;
                oCTrackServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetTrackServiceUri();
                oCTrackServiceSingleton.ContractType = typeof(MelreDex.WCFServices.TrackService.ITrackService);
                oCTrackServiceSingleton.ServiceType =
                    typeof(TrackReporter)
                    ;
                // Uses the existing TrackReporter.Instance rather than a new object, so the pipe
                // service and any other code using that Instance share one object.
                oCTrackServiceSingleton.ServiceSingletonInstance = TrackReporter.Instance;

                trackHost = oCTrackServiceSingleton;
            }

            return trackHost;
        }

        // PSData service
        public static PipeServiceDescriptor CreatePsDataHost()
        {
            // This and the remaining hosts all share the longer timeout profile described below.
            if (psDataHost == null)
            {
                NetNamedPipeBinding nB = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                nB.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
                nB.MaxConnections = 100;
                nB.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                // Four hours of allowed idle time, four times the logging, error reporting and
                // track hosts.
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                // Close, send and open each get ten minutes, instead of the binding's own defaults
                // that the three one-hour hosts keep.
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

                // Attaches the shared DeviceDataService.Instance, the same object other code
                // reaches through that property.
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
                // Apart from its Transport security, this binding uses the same timeouts and
                // quotas as the other four-hour hosts.
                nB.ReceiveTimeout = TimeSpan.FromHours(4);
                nB.CloseTimeout = TimeSpan.FromMinutes(10);
                nB.SendTimeout = TimeSpan.FromMinutes(10);
                nB.OpenTimeout = TimeSpan.FromMinutes(10);

                PipeServiceDescriptor oCActivationServiceSingleton = new PipeServiceDescriptor();
                oCActivationServiceSingleton.HostBinding = nB;
                oCActivationServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetActivationServiceUri();
                oCActivationServiceSingleton.ContractType = typeof(MelreDex.WCFServices.ActivationService.IActivationService);
                oCActivationServiceSingleton.ServiceType =
                    typeof(ActivationHandler)
                    ;
                // A new ActivationHandler is created once, when the descriptor is first built, and
                // stays with the cached descriptor afterwards.
                oCActivationServiceSingleton.ServiceSingletonInstance = new ActivationHandler();

                activationHost = oCActivationServiceSingleton;
            }

            return activationHost;
        }

        // Data sizes service
        public static PipeServiceDescriptor CreateDataSizesHost()
        {
            // Same build-once pattern with the four-hour timeout profile.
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

                PipeServiceDescriptor oCDataSizesServiceSingleton = new PipeServiceDescriptor();
                oCDataSizesServiceSingleton.HostBinding = nB;
                oCDataSizesServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetDataSizesServiceUri();
                oCDataSizesServiceSingleton.ContractType = typeof(MelreDex.WCFServices.DataSizesService.IDataSizesService);
                oCDataSizesServiceSingleton.ServiceType =
                    typeof(DataSizesHost)
                    ;
                // A fresh DataSizesHost is created here only on the first call, since later calls
                // return the cached descriptor.
                oCDataSizesServiceSingleton.ServiceSingletonInstance = new DataSizesHost();

                dataSizesHost = oCDataSizesServiceSingleton;
            }

            return dataSizesHost;
        }

        // Phone settings service
        public static PipeServiceDescriptor CreatePsSettingsHost()
        {
            // Same build-once pattern with the four-hour timeout profile.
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

                PipeServiceDescriptor oCPSSettingsServiceSingleton = new PipeServiceDescriptor();
                oCPSSettingsServiceSingleton.HostBinding = nB;
                oCPSSettingsServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetPsSettingsServiceUri();
                oCPSSettingsServiceSingleton.ContractType = typeof(MelreDex.WCFServices.PSSettingsService.IPSSettingsService);
                oCPSSettingsServiceSingleton.ServiceType =
                    typeof(PSSettingsServiceHost)
                    ;
                // As with data sizes, one PSSettingsServiceHost object is created on the first
                // call and kept with the descriptor.
                oCPSSettingsServiceSingleton.ServiceSingletonInstance = new PSSettingsServiceHost();

                psSettingsHost = oCPSSettingsServiceSingleton;
            }

            return psSettingsHost;
        }

        // Update service
        public static PipeServiceDescriptor CreateUpdateHost()
        {
            // Same build-once pattern; this is the second of the two hosts that use transport
            // security.
            if (updateHost == null)
            {
                // Transport mode with EncryptAndSign matches the activation host, so both
                // privileged pipes share one security setup.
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
                // Attaches the shared UpdateServiceHost.Instance rather than constructing a new
                // object.
                oCUpdateServiceSingleton.ServiceSingletonInstance = UpdateServiceHost.Instance;

                updateHost = oCUpdateServiceSingleton;
            }

            return updateHost;
        }


        // Lifetime service
        public static PipeServiceDescriptor CreateLifetimeHost()
        {
            // Same build-once pattern with the four-hour timeout profile.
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

                PipeServiceDescriptor oCLifetimeServiceSingleton = new PipeServiceDescriptor();
                oCLifetimeServiceSingleton.HostBinding = nB;
                oCLifetimeServiceSingleton.AssociatedWCFUri = WcfUriProvider.GetLifetimeServiceUri();
                oCLifetimeServiceSingleton.ContractType = typeof(MelreDex.WCFServices.LifetimeService.ILifetimeService);
                oCLifetimeServiceSingleton.ServiceType =
                    typeof(LifetimeService2)
                    ;
                // Attaches the shared LifetimeService2.Instance, the same object other code
                // reaches through that property.
                oCLifetimeServiceSingleton.ServiceSingletonInstance = LifetimeService2.Instance;

                lifetimeHost = oCLifetimeServiceSingleton;
            }

            return lifetimeHost;
        }

        // Drive Messages Service
        public static PipeServiceDescriptor CreateDriveMessagesHost()
        {
            // Same build-once pattern with the four-hour timeout profile, but like the error
            // reporting host it sets no service object.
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
                // Only the service type is given; this descriptor has no ServiceSingletonInstance.
                oCDriveMessagesServiceSingleton.ServiceType =
                    typeof(DriveMessagesService2)
                    ;

                driveMessagesHost = oCDriveMessagesServiceSingleton;
            }

            // Returns the cached descriptor, so each call after the first gives back the same
            // object and binding.
            return driveMessagesHost;
        }

    }
}
