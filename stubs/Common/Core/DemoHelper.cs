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

        /// <summary>
        /// The demo time of the workspace host. No host grants demo time here, so it counts as
        /// elapsed.
        /// </summary>
        public static bool IsTimeElapsed
        {
            get { return true; }
        }

        public static bool IsTrialExpiredWindowRequired { get; set; }

        /// <summary>
        /// Hands an expired demo to the host's signature check; without the host there is none to run.
        /// </summary>
        public static void RunSignaturePasser(bool isTrialExpired)
        {
        }
    }
}
