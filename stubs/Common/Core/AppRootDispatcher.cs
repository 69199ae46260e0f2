// Stand-in for the maker's framework: runs a delegate on the application's UI thread.
using System.Windows;

namespace Common.Core
{
    public static class AppRootDispatcher
    {
        public static void Run(Action action)
        {
            var application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
                action();
            else
                application.Dispatcher.Invoke(action);
        }
    }
}
