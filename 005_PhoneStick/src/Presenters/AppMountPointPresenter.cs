/*
 * Presents a mount point that is tied to an application, and keeps a selected-app presenter in
 * step with the model's Application. Replacing the associated mount point rebuilds the selected
 * app from the new model. Choosing an app writes it back into the model and asks
 * PresenterHelper.Current to apply the changed mount point. Both paths cast the model to
 * MountPointDetails, so they need that concrete type.
 */
using ActivationClient;

namespace PhoneStick.Presenters
{
    /// <summary>
    /// AppMountPoint presenter class.
    /// </summary>
    public sealed class AppMountPointPresenter : MountPointPresenter
    {
        #region Instance variables

        /// <summary>
        /// Starts as an empty collection, so DeviceApps is not null before a caller assigns one.
        /// </summary>
        private AppCollectionPresenter _deviceApps = new AppCollectionPresenter();

        private AppPresenter selectedApp;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the AppMountPointPresenter class.
        /// </summary>
        public AppMountPointPresenter()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AppMountPointPresenter class.
        /// </summary>
        /// <param name="mountPoint">Associated MountPoint model object.</param>
        public AppMountPointPresenter(MountPointDetails mountPoint)
            : base(mountPoint)
        {
            // By this point the base constructor has set AssociatedMountPoint, and that virtual
            // call ran the override below, which already built a presenter for the same
            // Application.
            selectedApp = new AppPresenter(mountPoint.Application);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/Sets the DeviceApps.
        /// </summary>
        public AppCollectionPresenter DeviceApps
        {
            get
            {
                return _deviceApps;
            }
            set
            {
                // The notification is raised only when a different instance is assigned.
                if (_deviceApps != value)
                {
                    _deviceApps = value;
                    OnPropertyChanged(StringTable.Get(4032));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the SelectedApp.
        /// </summary>
        public AppPresenter SelectedApp
        {
            get
            {
                return selectedApp;
            }
            set
            {
                // The value must be non-null, because its AssociatedApp is read to update the
                // model.
                selectedApp = value;
                var mountPoint = (MountPointDetails)AssociatedMountPoint;
                mountPoint.Application = value.AssociatedApp;
                // The current mount state is passed through, so only the application change is
                // pushed. No property-change notification is raised here.
                PresenterHelper.Current.ChangeMountPoint(this, IsMounted, true);
            }
        }

        #endregion

        /// <summary>
        /// Gets/Sets the AssociatedMountPoint.
        /// </summary>
        public override MountPointInfo AssociatedMountPoint
        {
            get
            {
                return base.AssociatedMountPoint;
            }
            set
            {
                if (base.AssociatedMountPoint != value)
                {
                    base.AssociatedMountPoint = value;
                    // The cast requires a MountPointDetails. This notification is raised in
                    // addition to the eight the base setter raises.
                    selectedApp = new AppPresenter(((MountPointDetails)value).Application);
                    OnPropertyChanged(StringTable.Get(4053));
                }
            }
        }
    }
}
