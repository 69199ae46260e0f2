/*
 * Holds device presenters in an observable list and exposes a default collection view sorted by
 * Status descending, then ShortDeviceInfo ascending. Child PropertyChanged notifications for
 * Status and IsConnected are forwarded as two typed events. The list's CollectionChanged keeps the
 * presenter subscriptions in step with its contents. Presenters that have left the list are
 * unsubscribed lazily, the next time they raise PropertyChanged.
 */
namespace PhoneStick.Presenters {
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Windows.Data;
	using Common.Core.Collections;



	public sealed class DeviceCollectionPresenter {
		public DeviceCollectionPresenter()
		{
			this.deviceCollection = new ObservableList<DevicePresenter>();
			// The default view is shared by every binding to this same list, so they all see this
			// sort order.
			this.deviceCollectionView = CollectionViewSource.GetDefaultView(this.deviceCollection);
			this.deviceCollectionView.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Descending));
			this.deviceCollectionView.SortDescriptions.Add(new SortDescription("ShortDeviceInfo", ListSortDirection.Ascending));

			// Attached before any item is added, so presenters added by the chained constructor's
			// AddRange are subscribed whether the list reports them as Add or Reset.
			this.DeviceCollection.CollectionChanged += this.OnDeviceCollectionChanged;
		}

		/// <summary>
		/// One presenter per device is built first so the list receives them all in a single
		/// AddRange.
		/// </summary>
		public DeviceCollectionPresenter(ActivationClient.DeviceList deviceCollection)
			: this()
		{
			var itemList = new List<DevicePresenter>(deviceCollection.Devices.Length);
			for (int i = 0; i < deviceCollection.Devices.Length; i++) {
				itemList.Add(new DevicePresenter(deviceCollection.Devices[i]));
			}
			this.DeviceCollection.AddRange(itemList);
		}

		public event Action<DevicePresenter> DeviceStatusChanged;
		public void RaiseDeviceStatusChanged(DevicePresenter devicePresenter)
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot leave a null delegate to invoke.
			var handler = this.DeviceStatusChanged;
			if (handler != null) {
				handler(devicePresenter);
			}
		}

		public event Action<DevicePresenter> IsDeviceConnectedChanged;
		public void RaiseIsDeviceConnectedChanged(DevicePresenter devicePresenter)
		{
			var handler = this.IsDeviceConnectedChanged;
			if (handler != null) {
				handler(devicePresenter);
			}
		}

		ObservableList<DevicePresenter> deviceCollection;
		public ObservableList<DevicePresenter> DeviceCollection {
			get {
				return this.deviceCollection;
			}
		}

		ICollectionView deviceCollectionView;
		public ICollectionView DeviceCollectionView {
			get {
				return this.deviceCollectionView;
			}
		}

		/// <summary>
		/// Add subscribes each new presenter and Remove unsubscribes each old one; entries that are
		/// null or not presenters are skipped.
		/// </summary>
		void OnDeviceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add: {
						for (int i = 0; i < e.NewItems.Count; i++) {
							var item = e.NewItems[i] as DevicePresenter;
							if (item != null) {
								item.PropertyChanged += this.OnChildDevicePresenterPropertyChanged;
							}
						}
						break;
					}
				case NotifyCollectionChangedAction.Remove: {
						for (int i = 0; i < e.OldItems.Count; i++) {
							var item = e.OldItems[i] as DevicePresenter;
							if (item != null) {
								item.PropertyChanged -= this.OnChildDevicePresenterPropertyChanged;
							}
						}
						break;
					}
				// A replaced item is unhooked at its next change, as items dropped by a Reset are.
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset: {
						// Every current item is unhooked before it is hooked again; removing a
						// handler that is absent does nothing, so each item ends with exactly one
						// subscription instead of a stacked second copy.
						for (int i = 0; i < this.DeviceCollection.Count; i++) {
							var item = this.DeviceCollection[i];
							if (item != null) {
								item.PropertyChanged -= this.OnChildDevicePresenterPropertyChanged;
							}
						}
						for (int i = 0; i < this.DeviceCollection.Count; i++) {
							var item = this.DeviceCollection[i];
							if (item != null) {
								item.PropertyChanged += this.OnChildDevicePresenterPropertyChanged;
							}
						}
						break;
					}
				// Move leaves subscriptions untouched.
				case NotifyCollectionChangedAction.Move:
					// not handled
					break;
			}
		}
		void OnChildDevicePresenterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A Reset names no removed items, so a presenter it dropped (a cleared list, a device
			// removed through RemoveAll) is unhooked here instead of reported.
			var presenter = sender as DevicePresenter;
			// IndexOf scans the list linearly on every child notification.
			if (presenter != null && this.DeviceCollection.IndexOf(presenter) < 0) {
				presenter.PropertyChanged -= this.OnChildDevicePresenterPropertyChanged;
				return;
			}
			// Only these two names are forwarded; any other name, including an empty or null one,
			// raises nothing.
			switch (e.PropertyName) {
				case "Status":
					this.RaiseDeviceStatusChanged((DevicePresenter)sender);
					break;
				case "IsConnected":
					this.RaiseIsDeviceConnectedChanged((DevicePresenter)sender);
					break;
			}
		}
	}
}
