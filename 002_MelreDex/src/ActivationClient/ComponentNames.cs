namespace ActivationClient {
/// <summary>
/// Fixed names for the tool's vendor and executables. Because they are consts, each value is
/// compiled into every referencing assembly, so changing one requires rebuilding those assemblies.
/// </summary>
public class ComponentNames {
	public const string VendorName = "Dratedex";
	public const string MainComponentName = "PhoneStick";
	public const string MainProcessName = "PhoneStick";
	public const string AutoPlayComponentName = "PhoneStickAutoPlay";
	public const string LimitationPopupComponentName = "CyvoMex";
	public const string CompatibilityManagerName = "CompatibilityManager";
	public const string TrayAgentName = "PhoneStickTrayAgent";
	public const string CrashReporterName = "PhoneStickCrashReporter";
	public const string ServiceName = "PhoneStickService";
	public const string LegacyIconName = "iStick";
}
}
