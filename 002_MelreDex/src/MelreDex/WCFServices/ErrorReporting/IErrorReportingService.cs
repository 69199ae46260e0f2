/*
 * One-way error sink: callers send source, version and details and do not wait for a reply.
 */
using System.ServiceModel;

namespace MelreDex.WCFServices.ErrorReporting
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IErrorReportingService")]
	public interface IErrorReportingService
	{
		[OperationContract(IsOneWay = true, Name = "ReportError")]
		void ReportError(string source, string version, string errorDetails);
	}
}
