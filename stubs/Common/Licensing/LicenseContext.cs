// Stand-in for the maker's licensing framework: the process's licence. Instance is the product's
// licence object (the product sets it at start); callers cast it to ConfigSource or LicenseManager.
namespace Common.Licensing
{
    public abstract class LicenseContext
    {
        public static LicenseContext Instance { get; set; }

        public abstract bool IsLimited(bool refresh);

        public abstract bool IsActivated(bool refresh);

        public bool IsNetworkAvailable(bool refresh)
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
