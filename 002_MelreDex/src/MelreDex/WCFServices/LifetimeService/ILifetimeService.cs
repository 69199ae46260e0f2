/*
 * Duplex contract whose only operations add and remove a subscriber id for
 * ILifetimeEventsSubscriber callbacks; it offers no queries.
 */
using System.ServiceModel;

namespace MelreDex.WCFServices.LifetimeService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "ILifetimeService", CallbackContract = typeof(ILifetimeEventsSubscriber))]
	public interface ILifetimeService
	{
		[OperationContract(Name = "SubscribeToLifetimeEvents")]
		bool SubscribeToLifetimeEvents(string subscriberId);

		[OperationContract(Name = "UnsubscribeFromLifetimeEvents")]
		void UnsubscribeFromLifetimeEvents(string subscriberId);

	}
}
