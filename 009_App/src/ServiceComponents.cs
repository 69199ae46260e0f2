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
        public bool c2fd8194c999cad9235e5df49ea94d122()
        {
            return Open(0, PipeServiceDescriptor.CreateLoggingHost);
        }

        /// <summary>Closes the Logging host.</summary>
        public void c83bae5d4de8c7d6e76ac9f4b010a2565()
        {
            Close(0);
        }

        /// <summary>Opens the ErrorReporting host.</summary>
        public bool cbb5251ac7c7dacb78fb89e5d533d49cd()
        {
            return Open(1, PipeServiceDescriptor.CreateErrorReportingHost);
        }

        /// <summary>Closes the ErrorReporting host.</summary>
        public void ca5079e1da11956063b6dc9dbbde81017()
        {
            Close(1);
        }

        /// <summary>Opens the Track host.</summary>
        public bool c4d19d411abb0f278e19e368abf379851()
        {
            return Open(2, PipeServiceDescriptor.CreateTrackHost);
        }

        /// <summary>Closes the Track host.</summary>
        public void c8d0a701d0b0b6ea8a1b452894d4b9f5a()
        {
            Close(2);
        }

        /// <summary>Opens the PsData host.</summary>
        public bool c79c6960e2736f61532fe7dda1e291090()
        {
            return Open(3, PipeServiceDescriptor.CreatePsDataHost);
        }

        /// <summary>Closes the PsData host.</summary>
        public void cb2c4f2459362f3f57fb59f040c1544a4()
        {
            Close(3);
        }

        /// <summary>Opens the Activation host.</summary>
        public bool cd11c829212fc5e32c4468744e4ccd98d()
        {
            return Open(4, PipeServiceDescriptor.CreateActivationHost);
        }

        /// <summary>Closes the Activation host.</summary>
        public void c3b91ac5609002dc0c7e82487c51ecf36()
        {
            Close(4);
        }

        /// <summary>Opens the DataSizes host.</summary>
        public bool cd98c0bae77a2f701876efa85b5c4ff96()
        {
            return Open(5, PipeServiceDescriptor.CreateDataSizesHost);
        }

        /// <summary>Closes the DataSizes host.</summary>
        public void c7d32b1f66920bdb95ba9395ca6ee44ba()
        {
            Close(5);
        }

        /// <summary>Opens the PsSettings host.</summary>
        public bool ca15581d8afde70b5ab48fddccbf6cb23()
        {
            return Open(6, PipeServiceDescriptor.CreatePsSettingsHost);
        }

        /// <summary>Closes the PsSettings host.</summary>
        public void c48b2e2446e1d74e2c6159d3fbb30fd59()
        {
            Close(6);
        }

        /// <summary>Opens the Update host.</summary>
        public bool ca063ae79bee1d826d2d1a89ccec36435()
        {
            return Open(7, PipeServiceDescriptor.CreateUpdateHost);
        }

        /// <summary>Closes the Update host.</summary>
        public void c75ddd0710fce54c564b91e272be6a1e2()
        {
            Close(7);
        }

        /// <summary>Opens the Lifetime host.</summary>
        public bool c02a5da1db8981eadb114ccb15dec8fb4()
        {
            return Open(8, PipeServiceDescriptor.CreateLifetimeHost);
        }

        /// <summary>Closes the Lifetime host.</summary>
        public void c1e01c32978ac3d60c0fe08a92c51b0e3()
        {
            Close(8);
        }

        /// <summary>Opens the DriveMessages host.</summary>
        public bool c18b9891fcd6b9e38db544e09e9410225()
        {
            return Open(9, PipeServiceDescriptor.CreateDriveMessagesHost);
        }

        /// <summary>Closes the DriveMessages host.</summary>
        public void c6c34de8c3251b5b3377d40c0bb386938()
        {
            Close(9);
        }
    }
}
