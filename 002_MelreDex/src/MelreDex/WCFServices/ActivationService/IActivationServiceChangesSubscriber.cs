/*
 * Callback contract the activation service invokes on subscribed clients; both operations are
 * one-way, one delivering the whole licence state in a single call, the other a numeric error
 * code.
 */
using System.ServiceModel;

namespace MelreDex.WCFServices.ActivationService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IActivationServiceChangesSubscriber")]
	public interface IActivationServiceChangesSubscriber
	{
		[OperationContract(IsOneWay = true, Name = "OnLicenseInfoChanged")]
		void OnLicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate);

		[OperationContract(IsOneWay = true, Name = "OnActivationErrorOccurred")]
		void OnActivationErrorOccurred(int errorCode);
	}
}
