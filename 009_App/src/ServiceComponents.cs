namespace App
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// The ten WCF hosts of the service, one per PipeServiceDescriptor. Each open method opens its
    /// host and returns whether it is open; each close method closes it. They are called in
    /// PipeServiceDescriptor's order by SessionWatcherService.OnStart and OnStop.
    /// </summary>
    public class ServiceComponents
    {
        private readonly ServiceHost[] hosts = new ServiceHost[10];

        private bool Open(int index, Func<PipeServiceDescriptor> descriptor)
        {
            try
            {
                if (hosts[index] == null)
                    hosts[index] = descriptor().OpenHost();
                return true;
            }
            catch (Exception ex)
            {
                Common.Core.Logging.Logger.Log(ex.ToString(), Common.Core.Logging.LogMessageLevel.Warning);
                return false;
            }
        }

        private void Close(int index)
        {
            var host = hosts[index];
            hosts[index] = null;
            if (host == null)
                return;
            try
            {
                host.Close();
            }
            catch (Exception)
            {
                host.Abort();
            }
        }

        /// <summary>Opens the Logging host.</summary>
        public bool OpenLoggingHost()
        {
            return Open(0, PipeServiceDescriptor.CreateLoggingHost);
        }

        /// <summary>Closes the Logging host.</summary>
        public void CloseLoggingHost()
        {
            Close(0);
        }

        /// <summary>Opens the ErrorReporting host.</summary>
        public bool OpenErrorReportingHost()
        {
            return Open(1, PipeServiceDescriptor.CreateErrorReportingHost);
        }

        /// <summary>Closes the ErrorReporting host.</summary>
        public void CloseErrorReportingHost()
        {
            Close(1);
        }

        /// <summary>Opens the Track host.</summary>
        public bool OpenTrackHost()
        {
            return Open(2, PipeServiceDescriptor.CreateTrackHost);
        }

        /// <summary>Closes the Track host.</summary>
        public void CloseTrackHost()
        {
            Close(2);
        }

        /// <summary>Opens the PsData host.</summary>
        public bool OpenPsDataHost()
        {
            return Open(3, PipeServiceDescriptor.CreatePsDataHost);
        }

        /// <summary>Closes the PsData host.</summary>
        public void ClosePsDataHost()
        {
            Close(3);
        }

        /// <summary>Opens the Activation host.</summary>
        public bool OpenActivationHost()
        {
            return Open(4, PipeServiceDescriptor.CreateActivationHost);
        }

        /// <summary>Closes the Activation host.</summary>
        public void CloseActivationHost()
        {
            Close(4);
        }

        /// <summary>Opens the DataSizes host.</summary>
        public bool OpenDataSizesHost()
        {
            return Open(5, PipeServiceDescriptor.CreateDataSizesHost);
        }

        /// <summary>Closes the DataSizes host.</summary>
        public void CloseDataSizesHost()
        {
            Close(5);
        }

        /// <summary>Opens the PsSettings host.</summary>
        public bool OpenPsSettingsHost()
        {
            return Open(6, PipeServiceDescriptor.CreatePsSettingsHost);
        }

        /// <summary>Closes the PsSettings host.</summary>
        public void ClosePsSettingsHost()
        {
            Close(6);
        }

        /// <summary>Opens the Update host.</summary>
        public bool OpenUpdateHost()
        {
            return Open(7, PipeServiceDescriptor.CreateUpdateHost);
        }

        /// <summary>Closes the Update host.</summary>
        public void CloseUpdateHost()
        {
            Close(7);
        }

        /// <summary>Opens the Lifetime host.</summary>
        public bool OpenLifetimeHost()
        {
            return Open(8, PipeServiceDescriptor.CreateLifetimeHost);
        }

        /// <summary>Closes the Lifetime host.</summary>
        public void CloseLifetimeHost()
        {
            Close(8);
        }

        /// <summary>Opens the DriveMessages host.</summary>
        public bool OpenDriveMessagesHost()
        {
            return Open(9, PipeServiceDescriptor.CreateDriveMessagesHost);
        }

        /// <summary>Closes the DriveMessages host.</summary>
        public void CloseDriveMessagesHost()
        {
            Close(9);
        }
    }
}
