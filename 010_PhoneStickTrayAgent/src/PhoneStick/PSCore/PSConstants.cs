using ActivationClient;

namespace PhoneStick.PSCore
{
    /// <summary>
    /// Program ids of the tray agent's three modes; each mode is single-instance under its own id
    /// and logs under it.
    /// </summary>
    public static class PSConstants
    {
        public const string TrayProgramId = ComponentNames.TrayAgentName;
        public const string DriveMessagesProgramId = ComponentNames.TrayAgentName + "DriveMessages";
        public const string IncorrectFormatProgramId = ComponentNames.TrayAgentName + "IncorrectFormat";
    }
}
