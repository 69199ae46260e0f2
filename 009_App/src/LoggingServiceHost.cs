/*
 * WCF service object, one instance shared by all calls that may run at once, which passes log
 * messages and threshold changes to a replaceable DispatchedFileLogger; while the writer is null,
 * both operations do nothing.
 */
namespace App
{
  using System;
  using System.ServiceModel;
  using MelreDex.WCFServices.LoggingService;

  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class LoggingServiceHost : ILoggingService
  {
    private DispatchedFileLogger writer;
    
    public LoggingServiceHost(DispatchedFileLogger writer)
    {
      this.writer = writer;
    }
    
    public DispatchedFileLogger Writer
    {
      get { return writer; }
      // May be replaced or set to null at any time; calls already running keep using the writer
      // they read.
      set { writer = value; }
    }

    public void Log(string source, string message, Common.Core.Logging.LogMessageLevel level)
    {
      // The field is read once, so a writer set to null on another thread meanwhile is not called.
      var current = writer;
      if (current != null)
        current.LogOnDispatcher(source, message, level);
    }

    public void SetLoggerTreshold(Common.Core.Logging.LogMessageLevel level)
    {
      var current = writer;
      if (current != null)
        current.LoggerTreshold = level;
    }
  }
}
