// Stand-in for the Dokan driver library: the check that the driver's libraries are installed and loaded.
// With no driver on this machine the stand-in's in-memory mounts are always available.
namespace Dokan
{
    public static class ModuleInitializer
    {
        public static bool ExternalLibsExists()
        {
            return true;
        }

        public static bool InitializeModule()
        {
            return ExternalLibsExists();
        }
    }
}
