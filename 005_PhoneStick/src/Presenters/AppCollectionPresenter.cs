/*
 * Holds an observable list of AppPresenter objects and subscribes to that list's change
 * notifications when constructed. The System.Xml.Serialization using suggests an XML use, but no
 * member of this class applies it.
 */
using System.Xml.Serialization;

using Common.Core.Collections;
using WpfAppEx = System.Windows.Application;

namespace PhoneStick.Presenters
{
    public sealed class AppCollectionPresenter
    {
        private ObservableList<AppPresenter> appCollection = new ObservableList<AppPresenter>();
        public ObservableList<AppPresenter> AppCollection
        {
            get { return appCollection; }
            // Assigning a new list does not move the CollectionChanged subscription, which stays
            // on the list created in the field initializer.
            set { appCollection = value; }
        }

        public AppCollectionPresenter()
        {
            appCollection.CollectionChanged += appCollection_CollectionChanged;
        }

        void appCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
    }
}
