/*
 * One-way callbacks asking a subscriber to terminate or start a process, given its name and an
 * argument array.
 */
using System.ServiceModel;

namespace MelreDex.WCFServices.LifetimeService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "ILifetimeEventsSubscriber")]
	public interface ILifetimeEventsSubscriber
	{
		[OperationContract(IsOneWay = true, Name = "OnTerminationRequired")]
		void OnTerminationRequired(string processName, string[] args);

		[OperationContract(IsOneWay = true, Name = "OnStartRequired")]
		void OnStartRequired(string processName, string[] args);
	}
}
