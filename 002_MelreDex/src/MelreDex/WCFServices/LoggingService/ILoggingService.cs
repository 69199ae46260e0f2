/*
 * One-way logging contract: clients send a source, message and LogMessageLevel, and can change the
 * threshold level, without waiting for a reply.
 */
using System.ServiceModel;
using Common.Core.Logging;

namespace MelreDex.WCFServices.LoggingService
{
	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "ILoggingService")]
	public interface ILoggingService
	{
		[OperationContract(IsOneWay = true, Name = "Log")]
		void Log(string source, string message, LogMessageLevel level);

		[OperationContract(IsOneWay = true, Name = "SetLoggerTreshold")]
		void SetLoggerTreshold(LogMessageLevel level);
	}
}
