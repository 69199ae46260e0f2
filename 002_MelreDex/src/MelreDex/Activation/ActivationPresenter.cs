/*
 * Mirrors the activation manager's state as bindable properties: an activated flag, two trial
 * flags and a user name. On creation it copies the current values, if the manager is initialized,
 * and subscribes to license changes. Each later change updates the activation flag and, when
 * activated, reclassifies the license type string. Setters raise change notifications only when a
 * value actually changes, and each trial flag also notifies the combined IsTrial.
 */
using System;

using System.ComponentModel;

using Common.Core;

using MelreDex.Activation;
using ActivationClient;

namespace MelreDex.Activation
{
	public class ActivationPresenter : INotifyPropertyChanged
	{
		private static ActivationPresenter _current;
		private bool _isActivated;
		private bool _isTrial_FB;
		private bool _isTrial_Twitter;
		private string _shorUserName;

		public static ActivationPresenter Current
		{
			get
			{
				// Created lazily on first access, without locking.
				if (_current == null)
					_current = new ActivationPresenter();

				return _current;
			}
		}
		
		public ActivationPresenter()
		{
			InitializeConnection();
		}

		public bool IsActivated
		{
			get { return _isActivated; }
			set
			{
				if (_isActivated != value)
				{
					_isActivated = value;

					OnPropertyChanged("IsActivated");
				}
			}
		}

		public bool IsTrial
		{
			get
			{
				if(IsTrial_FB)
					return true;

				return IsTrial_Twitter;
			}
		}

		public bool IsTrial_FB
		{
			get { return _isTrial_FB; }
			set
			{
				if (_isTrial_FB != value)
				{
					_isTrial_FB = value;

					OnPropertyChanged("IsTrial_FB");
					OnPropertyChanged("IsTrial");
				}
			}
		}

		public bool IsTrial_Twitter
		{
			get { return _isTrial_Twitter; }
			set
			{
				if (_isTrial_Twitter != value)
				{
					_isTrial_Twitter = value;

					OnPropertyChanged("IsTrial_Twitter");
					OnPropertyChanged("IsTrial");
				}
			}
		}

		public string ShorUserName
		{
			get { return _shorUserName; }
			set
			{
				if (_shorUserName != value)
				{
					_shorUserName = value;

					OnPropertyChanged("ShorUserName");
				}
			}
		}

		public void InitializeConnection()
		{
			// If the manager is not yet initialized, nothing is copied and no handler is attached.
			// This instance then sees no later changes unless InitializeConnection is called
			// again.
			if (!ActivationManager.Current.IsInitialized)
				return;

			this.IsActivated = ActivationManager.Current.IsActivated;
			if ( this.IsActivated )
				this.ProcessLicenseType( ActivationManager.Current.LicenseType );

			this.ShorUserName = ActivationManager.Current.ShorUserName;

			ActivationManager.Current.LicenseInfoChanged += Current_LicenseInfoChanged;
		}

		void Current_LicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
		{
			// Deactivation leaves the trial flags at their last values, because they are
			// recomputed only while activated.
			this.IsActivated = isActivated;

			if ( isActivated )
				this.ProcessLicenseType( licenseType );
		}

		private void ProcessLicenseType(string licenseType)
		{
			if (string.IsNullOrEmpty(licenseType))
			{
				IsTrial_FB = false;

				this.IsTrial_Twitter = false;

				return;
			}

			// Example: "Free Trial (Facebook)" sets the Facebook flag, and "Free Trial (Twitter)"
			// sets the Twitter flag. A non-trial type clears both flags. A trial type without
			// "Twitter" leaves the Twitter flag unchanged.
			licenseType = licenseType.Trim();
			if (IsLicenseTrial(licenseType))
			{
				IsTrial_FB = IsLicenseFacebookTrial(licenseType);

				if (licenseType.IndexOf("Twitter", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					this.IsTrial_Twitter = true;

					return;
				}
			}
			else
			{
				IsTrial_FB = false;

				this.IsTrial_Twitter = false;
			}
		}

		public static bool IsLicenseTrial(string licenseType)
		{
			if (licenseType != null)
			{
				// Only the prefix decides, case-insensitively, so "free trial (30 days)" also
				// counts as a trial.
				if (licenseType.StartsWith("Free Trial (", StringComparison.OrdinalIgnoreCase))
					return true;
			}

			return false;
		}
		
		public static bool IsLicenseFacebookTrial(string licenseType)
		{
			if(IsLicenseTrial(licenseType))
			{
				if (licenseType.IndexOf("Facebook", StringComparison.OrdinalIgnoreCase) >= 0)
					return true;
			}

			return false;
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

	}
}
