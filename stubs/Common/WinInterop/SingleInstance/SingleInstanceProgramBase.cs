// Stand-in for the maker's framework: a program that runs once per machine. The first instance
// holds a named semaphore, writes its process id beside the crash file and listens on
// GetSingleInstanceWcfUri; a later launch hands its arguments there (OnExternalArgumentsArrived)
// and runs RunSecondInstance; the first instance hands them to OnExternalArgumentsArrived and
// InstanceMonitor. ForceFirstInstanceCommandLineArgument skips the check.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Common.Core.WCFHelpers;
using Common.WinInterop.ManagedProgram;

namespace Common.WinInterop.SingleInstance
{
    public abstract class SingleInstanceProgramBase : ProgramBase
    {
        public enum SingleInstanceImplementation
        {
            WcfEndpoint,
            ConnectedWCF,
        }

        public SingleInstanceImplementation ImplementationUsed { get; set; }

        public abstract string ProgramId { get; set; }

        public abstract string OtherProcessesExecutionLockingSemaphoreName { get; set; }

        public virtual string ForceFirstInstanceCommandLineArgument
        {
            get { return Common.Core.Constants.ForceFirstInstanceCommandLineArgument; }
        }

        public abstract int RunFirstInstance(List<string> argsList);

        public abstract int RunSecondInstance(List<string> argsList);

        public virtual void OnExternalArgumentsArrived(string[] args)
        {
        }

        public abstract WCFUriBase GetSingleInstanceWcfUri(int processId);

        public override int RunInstance(List<string> argsList)
        {
            bool forced = argsList.Remove(ForceFirstInstanceCommandLineArgument);
            using (var semaphore = new Semaphore(1, 1, OtherProcessesExecutionLockingSemaphoreName))
            {
                bool acquired = semaphore.WaitOne(0);
                if (!acquired && !forced && PassToFirstInstance(argsList))
                    return RunSecondInstance(argsList);

                ServiceHost host = null;
                try
                {
                    int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                    host = new ServiceHost(new ArgumentsReceiver(this));
                    host.AddServiceEndpoint(typeof(ISingleInstanceService), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), GetSingleInstanceWcfUri(processId).Uri);
                    host.Open();
                    InstanceMonitor.Current.SetListening(true);
                    Directory.CreateDirectory(Path.GetDirectoryName(InstanceFile));
                    File.WriteAllText(InstanceFile, processId.ToString());
                }
                catch (Exception ex)
                {
                    Log("Single-instance endpoint not opened: " + ex.Message);
                }

                try
                {
                    return RunFirstInstance(argsList);
                }
                finally
                {
                    InstanceMonitor.Current.SetListening(false);
                    if (host != null)
                        host.Abort();
                    if (acquired)
                        semaphore.Release();
                }
            }
        }

        private string InstanceFile
        {
            get { return Path.Combine(Path.GetDirectoryName(Common.Core.Paths.CrashLocation), ProgramId + ".instance"); }
        }

        private bool PassToFirstInstance(List<string> argsList)
        {
            try
            {
                int processId = int.Parse(File.ReadAllText(InstanceFile));
                var factory = new ChannelFactory<ISingleInstanceService>(new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(GetSingleInstanceWcfUri(processId).Uri));
                try
                {
                    factory.CreateChannel().PassArguments(argsList.ToArray());
                    factory.Close();
                }
                catch
                {
                    factory.Abort();
                    throw;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log("Arguments not handed to the first instance: " + ex.Message);
                return false;
            }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        internal sealed class ArgumentsReceiver : ISingleInstanceService
        {
            private readonly SingleInstanceProgramBase program;

            public ArgumentsReceiver(SingleInstanceProgramBase program)
            {
                this.program = program;
            }

            public void PassArguments(string[] args)
            {
                program.OnExternalArgumentsArrived(args);
                InstanceMonitor.Current.RaiseExternalArgumentsArrived(args);
            }
        }
    }
}
