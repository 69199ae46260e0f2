/*
 * Provides a single shared license service that fills in the product-specific values the base
 * licensing class asks for: product info, name, key, version, and a settings saver bound to one
 * config file. IsTrialLicense reads the cached node-locked license through the base class and
 * classifies its type with the presenter's trial rule.
 */
using System;
using Common.WinInterop.Serialization;
using MelreDex.Activation;
using System.Reflection;

using Common.Core.Serialization;
using Common.Licensing;

namespace ActivationClient
{
	public class LicenseService : LicenseServiceBase
	{
		#region Singletone Instance Accociates

		private static LicenseService instance = new LicenseService();

		public static LicenseService Instance
		{
			get
			{
				return instance;
			}
		}

		#endregion

		/// <summary>
		/// Created once along with the instance, so every settings read and write shares this
		/// saver.
		/// </summary>
		private XmlFileSettingsSaver settingsFile = Common.WinInterop.Helpers.SettingsLoader.GetSaver("PerAct.Core.config");

		private LicenseService() {}

		#region Accociates for beter designing

		public override ProductInfo CurrentProductInfo
		{
			get
			{
				return new DefaultProductInfo();
			}
		}

		public override string ProductName
		{
			get
			{
				return StringResources.DecodeString(1525);
			}
		}

		public override string ProductKey
		{
			get
			{
				return "YOUR-PRODUCT-KEY";
			}
		}

		public override SettingsSaverBase SettingsSaver
		{
			get
			{
				return settingsFile;
			}
		}

		public override Version AssemblyVersion
		{
			get
			{
				return VersionInfo.Version;
			}
		}

		public bool IsTrialLicense(bool cannotReadAsTrue = false)
		{
			string licenseType;
			DateTime? licenseExpirationDate;
			Version licenseExpirationVersion;

            // When the cached info cannot be read, the result is false. The flag is only passed on
            // to the base reader.
            if( this.ReadCachedNodeLockedLicenseInfo(out licenseType, out licenseExpirationDate, out licenseExpirationVersion, cannotReadAsTrue) )
			{
				return MelreDex.Activation.ActivationPresenter.IsLicenseTrial(licenseType);
			}

			return false;
		} 

		#endregion
	}
}
