using System;
using Common.Core.Collections;
using MelreDex.Data;
using ActivationClient;
using Common.UI.Presenters;

namespace PhoneStick.Presenters
{
    public sealed class MountPointCollectionPresenter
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
        /// Handlers are attached to the list in use; a list assigned through MountCollection is
        /// watched in place of the one it replaces.
        /// </summary>
        ObservableList<MountPointPresenter> mountCollection = new ObservableList<MountPointPresenter>();

        public ObservableList<MountPointPresenter> MountCollection
        {
            get { return mountCollection; }
            set
            {
                mountCollection.CollectionChanged -= mountCollection_CollectionChanged;
                mountCollection = value;
                mountCollection.CollectionChanged += mountCollection_CollectionChanged;
                foreach (var mp in mountCollection) mp.PropertyChanged += mountPoint_PropertyChanged;
            }
        }

        public MountPointCollectionPresenter()
        {
            mountCollection.CollectionChanged += mountCollection_CollectionChanged;
        }

        void mountCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Items that are removed or replaced lose their handler; a Reset names no items, so
            // those it dropped lose it at their next change (see mountPoint_PropertyChanged).
            if (e.OldItems != null)
                foreach (var op in e.OldItems)
                    if (op is MountPointPresenter) ((MountPointPresenter)op).PropertyChanged -= mountPoint_PropertyChanged;
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Replace) return;
            // Every new item gets a handler, however many one notification adds.
            foreach (var ni in e.NewItems)
            {
                var np = ni as MountPointPresenter;
                if (np != null)
                {
                    np.PropertyChanged += mountPoint_PropertyChanged;
                }
            }
        }

        void mountPoint_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs ee)
        {
            MountPointPresenter mpp = s as MountPointPresenter;
            // A presenter no longer in the list (cleared, or left in a replaced list) is unhooked
            // instead of reported.
            if (mpp != null && mountCollection.IndexOf(mpp) < 0)
            {
                mpp.PropertyChanged -= mountPoint_PropertyChanged;
                return;
            }
            // "Status" is treated like "IsMounted" so either change reaches the device
            // presenter.
            if (ee.PropertyName == "IsMounted" || ee.PropertyName == "Status")
            {
                if (mpp != null)
                    RaiseMountPointChanged(mpp.AssociatedMountPoint);
            }
        }
    }
}
