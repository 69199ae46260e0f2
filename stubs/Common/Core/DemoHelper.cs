// Stand-in for the maker's shell helper: the program's workspace (see ShellActivation).
namespace Common.Core
{
    public static class DemoHelper
    {
        private static readonly ShellActivation shellActivation = new ShellActivation();

        public static ShellActivation ShellActivation
        {
            get { return shellActivation; }
        }
    }
}
