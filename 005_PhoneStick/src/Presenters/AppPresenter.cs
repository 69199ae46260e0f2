/*
 * Wraps an ApplicationInfo for binding, and loads its icon lazily. The first read of
 * ApplicationIcon returns null and starts a background thread. That thread fetches PNG bytes
 * through PresenterHelper.Current. The bytes are then decoded on the UI dispatcher, and a change
 * notification lets bindings pick up the image. An Interlocked flag keeps a second fetch from
 * starting while one is in progress. Equality and hashing depend only on the wrapped
 * ApplicationInfo.
 */
using System;
using System.Threading;
using System.Windows.Media.Imaging;
using Common.Core;
using Common.UI.Presenters;
using ActivationClient;

namespace PhoneStick.Presenters
{
    /// <summary>
    /// App presenter class.
    /// </summary>
    public sealed class AppPresenter : PropertyChangedClass
    {
        #region Instance variables

        /// <summary>
        /// Seeds GetHashCode, so a presenter with a null app still hashes to the type's hash code.
        /// </summary>
        private static readonly System.Type thisType = typeof(AppPresenter);

        private ApplicationInfo _associatedApp;
        private BitmapSource _applicationIcon;
        /// <summary>
        /// 0 means no fetch is running and 1 means a fetch is in progress. The field is an int
        /// because Interlocked.Exchange works on int fields.
        /// </summary>
        private int isIconUpdating;

        #endregion

        /// <summary>
        /// Initializes a new instance of the AppPresenter class.
        /// </summary>
        /// <param name="app">Associated application.</param>
        public AppPresenter(ApplicationInfo app)
        {
            // Goes through the setter, so the field starts null and the notifications fire for any
            // non-null app.
            AssociatedApp = app;
        }

        #region Properties

        /// <summary>
        /// Gets/Sets the AssociatedApp.
        /// </summary>
        public ApplicationInfo AssociatedApp
        {
            get
            {
                return _associatedApp;
            }
            set
            {
                if (_associatedApp != value)
                {
                    _associatedApp = value;
                    OnPropertyChanged(StringTable.Get(4076));
                    OnPropertyChanged(StringTable.Get(4103));
                }
            }
        }

        /// <summary>
        /// Gets the ApplicationName.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                // Requires a non-null AssociatedApp.
                return AssociatedApp.Name;
            }
        }

        /// <summary>
        /// Gets the ApplicationIcon.
        /// </summary>
        public BitmapSource ApplicationIcon
        {
            get
            {
                // A null icon triggers the fetch on each read until the dispatcher callback stores
                // an image.
                if (_applicationIcon == null)
                {
                    UpdateAppIconAsync(); 
                }

                return _applicationIcon;
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Update current icon in async.
        /// </summary>
        public void UpdateAppIconAsync()
        {
            // Exchange sets the flag to 1 and returns the old value. Only the caller that saw 0
            // starts a thread, so repeated reads while a fetch runs start nothing.
            if (Interlocked.Exchange(ref this.isIconUpdating, 1) == 0)
            {
                // It is a background thread, so a pending fetch does not keep the process alive at
                // shutdown.
                new Thread(UpdateAppIconSync) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Update current icon in sync.
        /// </summary>
        private void UpdateAppIconSync()
        {
            // Runs on the worker thread, and looks up the icon by the app's Udid and BundleId.
            var pngData = PresenterHelper.Current.ApplicationIcon(this.AssociatedApp.Udid, AssociatedApp.BundleId);
            if (pngData != null)
            {
                var mstream = new System.IO.MemoryStream(pngData);
                // The WPF image and the notification are created on the UI thread through
                // BeginInvoke, which queues the work without blocking the worker.
                PresenterHelper.CurrentApp.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Common.Core.Action)
                    delegate()
                    {
                        try
                        {
                            var bImage = new BitmapImage();
                            // StreamSource set between BeginInit and EndInit is applied when
                            // EndInit runs.
                            bImage.BeginInit();
                            bImage.StreamSource = mstream;
                            bImage.EndInit();
                            this._applicationIcon = bImage;
                            OnPropertyChanged(StringTable.Get(11369));
                            // Clearing the flag lets a later UpdateAppIconAsync call start another
                            // fetch.
                            Interlocked.Exchange(ref this.isIconUpdating, 0);
                        }
                        catch
                        {
                        }
                    });
            }
        }

        #endregion

        /// <summary>
        /// Two presenters are equal when their wrapped apps compare equal with ==. A null argument
        /// or an argument of another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            AppPresenter v = obj as AppPresenter;
            if (ReferenceEquals(v, null) == false)
            {
                return v._associatedApp == _associatedApp;
            }

            return false;
        }

        /// <summary>
        /// Matches Equals by using only the wrapped app. The result is the type hash XOR the app's
        /// hash, or the type hash alone when the app is null.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = thisType.GetHashCode();
            if (_associatedApp != null)
            {
                hashCode ^= _associatedApp.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Both null gives true. A null left side with a non-null right side gives false. Otherwise
        /// Equals decides, which also returns false for a null right side.
        /// </summary>
        public static bool operator ==(AppPresenter app1, AppPresenter app2)
        {
            bool app1IsNull = ReferenceEquals(app1, null);
            bool app2IsNull = ReferenceEquals(app2, null);
            if (app1IsNull && app2IsNull)
            {
                return true;
            }

            if (app1IsNull == false)
            {
                return app1.Equals(app2);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators cannot disagree.
        /// </summary>
        public static bool operator !=(AppPresenter app1, AppPresenter app2)
        {
            return !(app1 == app2);
        }
    }
}
