// Stand-in for the maker's framework: the base of every program's entry class. Run makes the
// program current, sends unhandled exceptions to OnUnhandledException and runs RunInstance.
using System;
using System.Collections.Generic;
using Common.Core.Logging;

namespace Common.WinInterop.ManagedProgram
{
    public abstract class ProgramBase
    {
        public static ProgramBase Current { get; private set; }

        public ILogger CurrentLogger
        {
            get { return Logger.CurrentLogger; }
            set { Logger.CurrentLogger = value; }
        }

        public void Log(string message)
        {
            Log(message, LogMessageLevel.Info);
        }

        public void Log(string message, LogMessageLevel level)
        {
            Logger.Log(message, level);
        }

        public int GetStandardSuccessExitCode()
        {
            return 0;
        }

        public int GetStandardErrorExitCode()
        {
            return 1;
        }

        public int Run(string[] args)
        {
            Current = this;
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                if (e.ExceptionObject is Exception ex)
                    OnUnhandledException(ex);
            };
            try
            {
                return RunInstance(new List<string>(args ?? new string[0]));
            }
            catch (Exception ex)
            {
                Log(ex.ToString(), LogMessageLevel.Important);
                OnUnhandledException(ex);
                return GetStandardErrorExitCode();
            }
        }

        public abstract int RunInstance(List<string> argsList);

        public virtual bool OnUnhandledException(Exception ex)
        {
            return false;
        }

        protected virtual void OnCleanup()
        {
        }
    }
}
