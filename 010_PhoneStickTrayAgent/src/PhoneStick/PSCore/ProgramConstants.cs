using ActivationClient;

namespace PhoneStick.PSCore
{
    /// <summary>
    /// How the tray agent starts the crash reporter: its exe and the switch that the reporter
    /// reads the error file from.
    /// </summary>
    public static class ProgramConstants
    {
        public const string ReportCrashExe = ComponentNames.CrashReporterName + ".exe";
        public const string CrashInfoCommandLineArg = "-errorfile ";
    }
}
