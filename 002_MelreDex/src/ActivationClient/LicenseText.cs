/*
 * Builds license text for the user by filling decoded format strings with a base license label
 * and, when a user name is known, two user-name phrases. The three builders differ only in which
 * format string they use. They also differ in whether they check that the activation manager is
 * initialized before reading its user name.
 */
using System;

namespace ActivationClient
{
	public static class LicenseText
	{
		public static string LicenseUserName
		{
			get
			{
				// Once a non-null name has been read, it is kept for the life of the process.
				if (licenseUserName == null)
					licenseUserName = ActivationManager.Current.ShorUserName;

				return licenseUserName;
			}
		}

		public static string GetLicenseSummary()
		{
			string userName = ActivationManager.Current.ShorUserName;
			string license = StringResources.DecodeString(3906);
			string license2 = string.Empty;
            if (userName != string.Empty)
            {
                license = license + StringResources.DecodeString(3927) + userName;
                license2 = StringResources.DecodeString(3930) + userName;
            }

            return String.Format(StringResources.DecodeString(3957), license, license2);
		}

		public static string GetLicenseDetails()
		{
			string userName = ActivationManager.Current.ShorUserName;
			string license = StringResources.DecodeString(3906);
			string license2 = string.Empty;
            if (userName != string.Empty)
            {
                license = license + StringResources.DecodeString(3927) + userName;
                license2 = StringResources.DecodeString(3930) + userName;
            }

            return String.Format(StringResources.DecodeString(4175), license, license2);
		}

		public static string FormatLicenseStatus(string status)
		{
			string userName = string.Empty;
			// Unlike the other builders, this one reads the user name only after initialization
			// and otherwise treats it as empty.
			if (ActivationManager.Current.IsInitialized)
				userName = ActivationManager.Current.ShorUserName;

			string license = StringResources.DecodeString(3906);
			string license2 = string.Empty;
			if (userName != string.Empty)
			{
				license = license + StringResources.DecodeString(3927) + userName;
				license2 = StringResources.DecodeString(3930) + userName;
			}

			// The third placeholder receives the caller's status text.
			return String.Format(StringResources.DecodeString(4391), license, license2, status);
		}

		private static string licenseUserName;
	}
}
