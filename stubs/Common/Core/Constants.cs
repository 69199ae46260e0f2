// Stand-in for the maker's framework constants: the ones the product reads.
namespace Common.Core
{
    public static class Constants
    {
        /// <summary>
        /// Starts a single-instance program as the first instance even when another one runs.
        /// </summary>
        public const string ForceFirstInstanceCommandLineArgument = "/forcefirstinstance";
    }
}
