using ActivationClient;

namespace PhoneStick.PSCore
{
    public static class AppNames
    {
        /// <summary>
        /// A const, so other assemblies keep the compiled-in value until they are rebuilt.
        /// </summary>
        public const string ProgramName = ComponentNames.TrayAgentName;
    }
}
