// Stand-in for the maker's licensing framework: the base of the product's licence object, which
// names the product and where its licence is kept.
using System;
using Common.Core.Serialization;

namespace Common.Licensing
{
    public abstract class LicenseServiceBase : LicenseManager
    {
        public abstract ProductInfo CurrentProductInfo { get; }
        public abstract string ProductName { get; }
        public abstract SettingsSaverBase SettingsSaver { get; }
        public abstract Version AssemblyVersion { get; }

        /// <summary>
        /// Reads the licence kept on this machine. None is kept (the activation server grants
        /// none), so nothing is read: the values are null and the result is cannotReadAsTrue.
        /// </summary>
        public bool ReadCachedNodeLockedLicenseInfo(out string licenseType, out DateTime? licenseExpirationDate, out Version licenseExpirationVersion, bool cannotReadAsTrue)
        {
            licenseType = GetLicenseType(false);
            licenseExpirationDate = GetLicenseExpirationDate(false);
            licenseExpirationVersion = GetLicenseExpirationVersion(false);
            return GetIsActivated(false) || cannotReadAsTrue;
        }
    }
}
