using System;
using System.Collections.Generic;

namespace DriversInstaller
{
    public interface IDriverManager
    {
        /// <summary>Errors, the exception behind them, and whether to offer a report and a retry.</summary>
        event Common.Core.Action<List<Error>, Exception, bool, bool> ExceptionOccurs;
    }
}
