using System;

namespace Support
{
    /// <summary>
    /// Process start of the client programs, before anything else runs. The service starts them
    /// with its own working folder, so the folder is set to the program's own, where the relative
    /// paths of its files point.
    /// </summary>
    public static class Bootstrap
    {
        public static void Initialize()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
