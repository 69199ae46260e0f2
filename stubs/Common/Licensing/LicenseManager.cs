// Stand-in for the maker's licensing framework: the licence state and activation. The state comes
// only from a licence the activation server granted; the server stand-in grants none, so the
// product stays unlicensed, limited and not activated.
using System;
using System.Threading;

namespace Common.Licensing
{
    public abstract class LicenseManager : ConfigSource
    {
        private ActivationResultEventArgs grantedLicense;

        public event Common.Core.Action LicenseChanged;
        public event Common.Core.Action LicenseInfoChanged;
        public event Common.Core.Action<LicenseManager, ActivationResultEventArgs> ActivationCompleted;
        public event Common.Core.Action<LicenseManager, ActivationResultEventArgs> ActivationErrorOccurred;

        public abstract string ProductKey { get; }

        public bool GetIsActivated(bool refresh)
        {
            return grantedLicense != null;
        }

        public override bool IsActivated(bool refresh)
        {
            return GetIsActivated(refresh);
        }

        public override bool IsLicensed(bool refresh)
        {
            return GetIsActivated(refresh);
        }

        public override bool IsLimited(bool refresh)
        {
            return !GetIsActivated(refresh);
        }

        /// <summary>No licence, no expiry: only a granted licence can expire.</summary>
        public bool IsLicenseExpired(bool refresh)
        {
            return false;
        }

        public override string GetEdition(bool refresh)
        {
            return string.Empty;
        }

        public string GetLicenseType(bool refresh)
        {
            return null;
        }

        public Version GetLicenseExpirationVersion(bool refresh)
        {
            return null;
        }

        public DateTime? GetLicenseExpirationDate(bool refresh)
        {
            return null;
        }

        public bool IsGoodChangeEnabled(bool refresh)
        {
            return false;
        }

        public string GetActivationCode(bool refresh)
        {
            return "Not set";
        }

        /// <summary>Asks the activation server on a pool thread and raises the outcome.</summary>
        public void AsyncActivate(string activationNumber, string email)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                ActivationResultEventArgs result;
                if (string.IsNullOrEmpty(activationNumber))
                    result = new ActivationResultEventArgs { IsEmptyActivationNumbe = true };
                else
                    result = ActivationServer.Activate(ProductKey, activationNumber, email);
                if (IsRefused(result))
                {
                    ActivationErrorOccurred?.Invoke(this, result);
                    return;
                }
                grantedLicense = result;
                ActivationCompleted?.Invoke(this, result);
                LicenseChanged?.Invoke();
                LicenseInfoChanged?.Invoke();
                OnReloaded();
            });
        }

        private static bool IsRefused(ActivationResultEventArgs r)
        {
            return r.Error != null || r.IsEmptyActivationNumbe || r.IsActivationNumberInvalidFormat || r.IsServerReturnsEmptyLicense
                || r.IsInternalCryptographicsError || r.IsActiovationNumberCapacityExceeded || r.IsServerReturnsInvalidResponse
                || r.IsServerReturnsNotSigned || r.IsServerReturnsInvalidSignature || r.IsActivationNumberReject || r.IsInternalNetworkError;
        }
    }
}
