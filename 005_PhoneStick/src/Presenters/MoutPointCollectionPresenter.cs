using System;
using Common.Core.Collections;
using MelreDex.Data;
using ActivationClient;
using Common.UI.Presenters;

namespace PhoneStick.Presenters
{
    public sealed class MoutPointCollectionPresenter
    {
        /// <summary>
        /// Occurs when the MountPoint "IsMounted" value is changed
        /// </summary>
        public event Action<MountPointInfo> MountPointChanged;

        /// <summary>
        /// Raises the <see cref="MountPointChanged">MountPointChanged</see> event
        /// </summary>
        /// <param name="mountPoint">The mount point that has been changed</param>
        public void RaiseMountPointChanged(MountPointInfo mountPoint)
        {
            if (MountPointChanged != null)
                MountPointChanged(mountPoint);
        }

        /// <summary>
        /// Handlers are attached only to this initial list; a list assigned through MountCollection
        /// is not watched.
        /// </summary>
        ObservableList<MountPointPresenter> mountCollection = new ObservableList<MountPointPresenter>();

        public ObservableList<MountPointPresenter> MountCollection
        {
            get { return mountCollection; }
            set { mountCollection = value; }
        }

        public MoutPointCollectionPresenter()
        {
            mountCollection.CollectionChanged += mountCollection_CollectionChanged;
        }

        void mountCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled; items that are removed or replaced keep their handlers.
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add) return;
            // Only the first new item gets a handler, so a multi-item Add leaves the rest
            // unwatched.
            var np = e.NewItems[0] as MountPointPresenter;
            if (np != null)
            {
                np.PropertyChanged += (s, ee) =>
                {
                    // "Status" is treated like "IsMounted" so either change reaches the device
                    // presenter.
                    if (ee.PropertyName == "IsMounted" || ee.PropertyName == "Status")
                    {
                        MountPointPresenter mpp = s as MountPointPresenter;
                        if (mpp != null)
                            RaiseMountPointChanged(mpp.AssociatedMountPoint);
                    }
                };
            }
        }
    }
}
