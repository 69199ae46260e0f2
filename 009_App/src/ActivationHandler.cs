/*
 * Exposes the licensing state of the shared LicenseManager to WCF clients and pushes changes back
 * to them over duplex callback channels. The constructor subscribes to the manager's events.
 * Clients register a callback channel under an id, and each license change or activation error is
 * broadcast to every registered channel. Network-type activation errors are reported as a
 * refreshed license state. Other errors are packed into an integer code. Every read and write of
 * the subscriber map happens under lock(this), and a subscriber whose callback throws is dropped.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using MelreDex.WCFServices.ActivationService;
using MelreDex.TrackReporting;
using Common.WinInterop;
using Common.WinInterop.Helpers;
using Common.Licensing;
using Common.WinInterop.ManagedProgram;
using Common.Core.Exceptions;
using Common.Core.Logging;
using System.ServiceModel.Channels;
using System.ServiceProcess;

namespace App
{
    /// <summary>
    /// One instance serves all clients and calls may run concurrently, which is why every use of
    /// the subscriber dictionary below is locked.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = global::System.ServiceModel.ConcurrencyMode.Multiple)]
    public class ActivationHandler : IActivationService
    {
        /// <summary>
        /// Keyed by the client-chosen subscriber id, so subscribing twice with the same id replaces
        /// the earlier callback channel.
        /// </summary>
        private Dictionary<string, IActivationServiceChangesSubscriber> activationServiceChangesSubscribers 
            = new Dictionary<string, IActivationServiceChangesSubscriber>();


        #region Constructors

        /// <summary>
        /// The casts require LicenseContext.Instance to be a LicenseManager; otherwise construction
        /// throws InvalidCastException.
        /// </summary>
        public ActivationHandler()
        {
            ((LicenseManager)LicenseContext.Instance).LicenseInfoChanged += PSProgram_LicenseInfoChanged;
            ((LicenseManager)LicenseContext.Instance).ActivationErrorOccurred += PSProgram_ActivationErrorOccurred;
        }
        
        #endregion

        #region [Private methods]

        private void PSProgram_LicenseInfoChanged()
        {
            RaseOnLicenseInfoChanged();
        }

        private void PSProgram_ActivationErrorOccurred(LicenseManager arg1, ActivationResultEventArgs arg2)
        {
            Logger.Log(string.Format(StringResources.ReadString(5115), arg2.IsInternalNetworkError, arg2.ServerAddress ?? "null", arg2.Error != null ? arg2.Error.ToString() : "null"), LogMessageLevel.Info);
            // A bad server signature is handled the same way as an internal network error: no
            // error code is sent, and subscribers only get a fresh license snapshot.
            bool isNetworkError = arg2.IsInternalNetworkError || arg2.IsServerReturnsInvalidSignature;
            if (isNetworkError)
            {
                SettingsStore.Instance.SetServerAddress(arg2.ServerAddress);
                // Live network access picks which track is sent: the server being unreachable or
                // no network at all.
                if (LicenseContext.Instance.IsNetworkAvailable(false))
                {
                    TrackReporter.Instance.SendTrack(TrackTypes.ActivationServerUnreachable, new string[0]);
                }
                else
                {
                    TrackReporter.Instance.SendTrack(TrackTypes.ActivationNoNetwork, new string[0]);
                }
                RaseOnLicenseInfoChanged();
                return;
            }
            // Only errors outside the network group above reach subscribers as a packed error
            // code.
            RaseOnActivationErrorOccurred(ActivationItem(arg2));
        }
        /// <summary>
        /// Packs the first matching error flag into the top byte and the server error code into the
        /// low 24 bits; with no flag set the category is 0. Example: an invalid response carrying
        /// ErrorCode 17 gives (6 &lt;&lt; 24) + 17 = 100663313.
        /// </summary>
        private int ActivationItem(ActivationResultEventArgs e)
        {
            int result;
            int ec = 0;
            if (e.IsEmptyActivationNumbe)
            {
                result = 1;
            }
            else if (e.IsActivationNumberInvalidFormat)
            {
                result = 2;
            }
            else if (e.IsServerReturnsEmptyLicense)
                result = 3;
            else if (e.IsInternalCryptographicsError)
                result = 4;
            else if (e.IsActiovationNumberCapacityExceeded)
                result = 5;
            else if (e.IsServerReturnsInvalidResponse)
            {
                result = 6;
                // Only the invalid-response case carries a detail code, and only when the error is
                // an ErrorCodeException; otherwise the low bits stay 0.
                ErrorCodeException errorCodeException = e.Error as ErrorCodeException;
                if (errorCodeException != null)
                    ec = errorCodeException.ErrorCode;
            }
            else if (e.IsServerReturnsNotSigned)
                result = 7;
            else if (e.IsServerReturnsInvalidSignature)
                result = 8;
            else if (e.IsActivationNumberReject)
                result = 9;
            else if (e.IsInternalNetworkError)
                result = 10;
            else
                result = 0;

            return (result << 24) + ec;
        }
        
        #endregion
        #region IActivationService Members

        public bool SubscribeToActivationChanges(string subscriberId)
        {
            lock (this)
            {
                try
                {
                    // Works only inside a WCF operation on a duplex contract; any failure here,
                    // including a missing operation context, makes the method return false.
                    IActivationServiceChangesSubscriber subscriber = System.ServiceModel.OperationContext.Current.
                        GetCallbackChannel<IActivationServiceChangesSubscriber>();
                    activationServiceChangesSubscribers[subscriberId] = subscriber;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public void UnsubscribeFromActivationChanges(string subscriberId)
        {
            lock (this)
            {
                // Removing an unknown id does nothing.
                activationServiceChangesSubscribers.Remove(subscriberId);
            }
        }

        public bool GetIsActivated()
        {
            return ((LicenseManager)LicenseContext.Instance).GetIsActivated(false);
        }


        public string GetLicenseType()
        {
            return ((LicenseManager)LicenseContext.Instance).GetLicenseType(false);
        }

        public string GetLicenseExpirationVersion()
        {
            // A missing expiration version is returned to the client as null rather than an empty
            // string.
            Version ver = ((LicenseManager)LicenseContext.Instance).GetLicenseExpirationVersion(false);
            if (ver != null)
                return ver.ToString();
            else
                return null;
        }

        public string GetLicenseExpirationDate()
        {
            DateTime? ed = ((LicenseManager)LicenseContext.Instance).GetLicenseExpirationDate(false);
            if (ed == null)
                return null;
            // Two-digit day, month and year plus 24-hour time. The ':' follows the current
            // culture's time separator.
            return ed.Value.ToString(@"dd.MM.yy HH:mm");
        }

        public void Activate(string actNumber, string email)
        {
            // The activation number is masked in the log, while the email is logged as given. The
            // call is asynchronous, so results come back only through the manager's events.
            ProgramBase.Current.Log(string.Format("Activate. actNumber - {0}; email - {1}", actNumber != null ? "***" : "null", email ?? "null" ), LogMessageLevel.Info);
            ((LicenseManager)LicenseContext.Instance).AsyncActivate(actNumber, email);
        }

        public string GetShorUserName()
        {
            return UserInfo.ShortUserName;
        }
        
        #endregion

        /// <summary>
        /// Reads the license state once, so every subscriber gets the same snapshot.
        /// </summary>
        private void RaseOnLicenseInfoChanged()
        {
            lock (this)
            {
                bool IsActivated = GetIsActivated();
                string LicenseType = GetLicenseType();
                string LicenseExpirationVersion = GetLicenseExpirationVersion();
                string LicenseExpirationDate = GetLicenseExpirationDate();
                // Iterates over a copy of the keys so that removing a failing subscriber inside
                // the loop does not break enumeration.
                List<string> subscriberIds = new List<string>(activationServiceChangesSubscribers.Keys);
                for (int i = 0; i < subscriberIds.Count; i++)
                {
                    try
                    {
                        activationServiceChangesSubscribers[subscriberIds[i]].
                            OnLicenseInfoChanged(IsActivated, LicenseType, LicenseExpirationVersion, LicenseExpirationDate);
                    }
                    catch
                    {
                        // A callback that throws, for example a closed client channel, unregisters
                        // that subscriber; the remaining subscribers are still notified.
                        activationServiceChangesSubscribers.Remove(subscriberIds[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same copy-iterate-remove pattern as the license broadcast, sending the
        /// packed code built by ActivationItem.
        /// </summary>
        private void RaseOnActivationErrorOccurred(int errorCode)
        {
            lock (this)
            {
                List<string> subscriberIds = new List<string>(activationServiceChangesSubscribers.Keys);
                for (int i = 0; i < subscriberIds.Count; i++)
                {
                    try
                    {
                        activationServiceChangesSubscribers[subscriberIds[i]].OnActivationErrorOccurred(errorCode);
                    }
                    catch
                    {
                        activationServiceChangesSubscribers.Remove(subscriberIds[i]);
                    }
                }
            }
        }

    }




}
