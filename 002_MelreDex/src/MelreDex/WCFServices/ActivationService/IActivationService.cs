/*
 * Duplex service contract for licence activation: a client registers a subscriber id to receive
 * IActivationServiceChangesSubscriber callbacks, queries activation state and licence details
 * returned as strings, and requests activation. Activate is one-way, so the caller gets no return
 * value or fault from it and can learn the result only through the callback contract or later
 * queries.
 */
using System.ServiceModel;

namespace MelreDex.WCFServices.ActivationService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IActivationService", CallbackContract = typeof(IActivationServiceChangesSubscriber))]
	public interface IActivationService
	{
		[OperationContract(Name = "SubscribeToActivationChanges")]
		bool SubscribeToActivationChanges(string subscriberId);

		[OperationContract(Name = "UnsubscribeFromActivationChanges")]
		void UnsubscribeFromActivationChanges(string subscriberId);


		[OperationContract(Name = "GetIsActivated")]
		bool GetIsActivated();

		[OperationContract(Name = "GetLicenseType")]
		string GetLicenseType();

		[OperationContract(Name = "GetLicenseExpirationVersion")]
		string GetLicenseExpirationVersion();

		[OperationContract(Name = "GetLicenseExpirationDate")]
		string GetLicenseExpirationDate();

		[OperationContract(Name = "Activate", IsOneWay = true)]
		void Activate(string actNumber, string email);

		[OperationContract(Name = "GetShorUserName")]
		string GetShorUserName();
	}
}
