/*
 * Drives the device panel. It binds the visibility of the two bottom grids to the activation
 * state, shows how many bytes can still be transferred and how many have been transferred, and
 * keeps the device list's selection in step with the shared presenters. All wiring happens once,
 * in InitializeConnection, which the constructor calls after InitializeComponent. After that,
 * handlers from the mount service, the activation manager and the device collection update the
 * texts and the current item, mostly through the Dispatcher. Selection changes flow back out by
 * setting PresenterHelper.Current.CurrentDevicePresenter.
 */
using Common.UI.Controls;
using Common.UI.ControlExtenders;
using PhoneStick.Localization;
using PhoneStick.Presenters;
using PhoneStick.Windows;
using ActivationClient;
using MelreDex.Activation;
using MelreDex.Mount.Service;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Common.WinInterop.Helpers;
using Common.Core.Logging;
using Common.Core.ConverterPrimitives;
using Common.Core;
using System.Windows.Media.Animation;
using Common.UI.Animations;
using PhoneStick.Controls;
using System.Linq.Expressions;
using System.Collections.Specialized;
using System.Dynamic;


namespace PhoneStick.MainControls
{
	/// <summary>
	/// Interaction logic for DevicesPanel.xaml
	/// </summary>
	public sealed partial class DevicesPanel : ContentPanelBase, IPageAnimation
	{
		/// <summary>
		/// Latest transferred total received from the mount service; it is compared with
		/// lastShownUsedBytes to limit how often the total text is rewritten.
		/// </summary>
		ulong currentUsedBytes;
		/// <summary>
		/// Transferred total at the last refresh made by the change handler; it starts at zero.
		/// </summary>
		ulong lastShownUsedBytes;

		public DevicesPanel()
		{
			InitializeComponent();

			// Subscribing here lets the list scroll the selected item into view once its
			// containers exist.
			this.deviceList.ItemContainerGenerator.StatusChanged += new EventHandler(OnDeviceListContainerGeneratorStatusChanged);

			// Must run after InitializeComponent, because it binds and fills the named elements.
			InitializeConnection();
		}


		/// <summary>
		/// Both bottom grids share the same two sources; passing "Inverted" as the converter
		/// parameter gives the opposite visibility, so exactly one grid shows.
		/// </summary>
		MultiBinding CreateBindingForBottomGrids(bool inverted)
		{
			MultiBinding multiBinding = new MultiBinding();
			Binding isActivatedBinding = new Binding()
			{
				Source = ActivationPresenter.Current,
				Path = new PropertyPath("IsActivated")
			};
			Binding licenseTypeBinding = new Binding()
			{
				Source = ActivationPresenter.Current,
				Path = new PropertyPath("IsTrial")
			};
			multiBinding.Bindings.Add(isActivatedBinding);
			multiBinding.Bindings.Add(licenseTypeBinding);
			multiBinding.Converter = new IsActivatedIsTrialToVisibilityMultiConverter();
			if (inverted)
			{
				multiBinding.ConverterParameter = "Inverted";
			}

			return multiBinding;
		}
		public void InitializeConnection()
		{
			MultiBinding notActivatedBinding = CreateBindingForBottomGrids(false);
			// The activated grid gets the inverted parameter, so the same inputs give the two
			// grids opposite visibility.
			MultiBinding activatedBinding = CreateBindingForBottomGrids(true);

			BindingExpressionBase bindingExpressionBase = this.notActivatedGrid.SetBinding(UIElement.VisibilityProperty, notActivatedBinding);
			BindingExpressionBase activatedBindingExpressionBase = this.activatedGrid.SetBinding(UIElement.VisibilityProperty, activatedBinding);

			// The license handler is attached only if the activation manager is already
			// initialized at construction; otherwise this panel never receives license changes.
			if (ActivationManager.Current.IsInitialized)
			{
				ActivationManager.Current.LicenseInfoChanged += new Common.Core.Action<bool, string, string, string>(delegate(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDat)
				{
					bool isBuyLicense = !ActivationPresenter.IsLicenseTrial(licenseType);
					// Only an activated license whose type counts as trial refreshes the total;
					// the service is queried on the raising thread, and only the text update is
					// posted to the UI thread.
					if (isActivated && !isBuyLicense)
					{
						if (MountServiceClient.Current.Connect())
						{
							DataSize partAndTotalBytesCount2 = MountServiceClient.Current.GetTransferredBytesCount();
							string stringTotalTransferred = BytesCountToStringConverterPrimitive.SafeConvert((long)partAndTotalBytesCount2.TransferredBytesOfSpaceReservation,
								PhoneStickLocalizedResources.Current, true);
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(delegate()
								{
									// An empty converted string is shown as " 0 B" instead.
									this.youTotalTransfer.SetTextForInlines(string.Format(PhoneStickLocalizedResources.Current.YouTotalTransfer, !(stringTotalTransferred == string.Empty) ? stringTotalTransferred : " 0 B"));
								}));
						}
					}
				});
			}

			string stringCanTransfer;
			string stringTotalTransfer;
			ulong canTransfer;

			// When Connect fails, the transfer texts keep their defaults and no transfer-change
			// handler is attached.
			if (MountServiceClient.Current.Connect())
			{
				DataSize partAndTotalBytesCount = MountServiceClient.Current.GetTransferredBytesCount();
				// The remaining allowance is reserved minus transferred, clamped to zero so the
				// unsigned subtraction cannot wrap: reserved 5000 and transferred 6000 gives 0.
				canTransfer = (partAndTotalBytesCount.BytesReservedForTransfer < partAndTotalBytesCount.TransferredBytesOfSpaceReservation) ? ((ulong)0) : ((ulong)(partAndTotalBytesCount.BytesReservedForTransfer - partAndTotalBytesCount.TransferredBytesOfSpaceReservation));
				stringCanTransfer = BytesCountToStringConverterPrimitive.SafeConvert((long)canTransfer, PhoneStickLocalizedResources.Current, true);
				stringTotalTransfer = BytesCountToStringConverterPrimitive.SafeConvert((long)partAndTotalBytesCount.TransferredBytesOfSpaceReservation, PhoneStickLocalizedResources.Current, true);

				// Less than 1024 bytes left counts as nothing left. For example, reserved 5000 and
				// transferred 4500 leaves 500, so the cannot-transfer message is shown instead of
				// an amount.
				if (canTransfer >= 1024)
				{
					this.youCanTransfer.SetTextForInlines(string.Format(PhoneStickLocalizedResources.Current.YouCanTransfeAboutFull, stringCanTransfer));
				}
				else
				{
					this.youCanTransfer.SetTextForInlines(PhoneStickLocalizedResources.Current.YouCanNotTransfeFull);
				}

				this.youTotalTransfer.SetTextForInlines(string.Format(PhoneStickLocalizedResources.Current.YouTotalTransfer, !(stringTotalTransfer == string.Empty) ?
					stringTotalTransfer : " 0 B"));

				// The handler overwrites the captured locals canTransfer and the two strings on
				// each event; all its work is posted with BeginInvoke, so it runs on the UI thread
				// without blocking the raising thread.
				MountServiceClient.Current.TransferredBytesCountChanged += new System.Action<DataSize>(delegate (DataSize partAndTotalBytesCount2)
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(delegate()
					{
						canTransfer = (partAndTotalBytesCount2.BytesReservedForTransfer < partAndTotalBytesCount2.TransferredBytesOfSpaceReservation) ? ((ulong)0) : ((ulong)(partAndTotalBytesCount2.BytesReservedForTransfer - partAndTotalBytesCount2.TransferredBytesOfSpaceReservation));
						stringCanTransfer = BytesCountToStringConverterPrimitive.SafeConvert((long)canTransfer, PhoneStickLocalizedResources.Current, true);
						stringTotalTransfer = BytesCountToStringConverterPrimitive.SafeConvert((long)partAndTotalBytesCount2.TransferredBytesOfSpaceReservation, PhoneStickLocalizedResources.Current, true);

						if (canTransfer >= 1024)
						{
							this.youCanTransfer.SetTextForInlines(string.Format(PhoneStickLocalizedResources.Current.YouCanTransfeAboutFull, stringCanTransfer));
						}
						else
						{
							this.youCanTransfer.SetTextForInlines(PhoneStickLocalizedResources.Current.YouCanNotTransfeFull);
						}

						this.currentUsedBytes = partAndTotalBytesCount2.TransferredBytesOfSpaceReservation;
						// The total text is rewritten only after the total has grown by at least
						// 23068672 bytes since the last shown value. For example, last shown 0 and
						// current 10,000,000 leaves the text unchanged, while the can-transfer
						// text above updates on every event.
						if (this.currentUsedBytes - this.lastShownUsedBytes >= 23068672)
						{
							this.youTotalTransfer.SetTextForInlines(string.Format(PhoneStickLocalizedResources.Current.YouTotalTransfer, !(stringTotalTransfer == string.Empty) ? stringTotalTransfer : " 0 B"));

							this.lastShownUsedBytes = this.currentUsedBytes;
						}
					}));
				});
			}

			// The list shows the presenter's collection view, so the selection follows the view's
			// current item.
			this.deviceList.ItemsSource = PresenterHelper.Current.DeviceCollectionPresenter.DeviceCollectionView;

			PresenterHelper.Current.DeviceCollectionPresenter.IsDeviceConnectedChanged += new System.Action<DevicePresenter>((DevicePresenter devicePresenter) =>
			{
				// Invoke is synchronous, so the raising thread waits until the UI thread has moved
				// the current item.
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
				{
					// Only a device that is connected becomes current; other changes leave the
					// current item as it is.
					if ((devicePresenter != null) && (devicePresenter.IsConnected))
					{
						PresenterHelper.Current.DeviceCollectionPresenter.DeviceCollectionView.MoveCurrentTo(devicePresenter);
					}
				}));
			});

			PresenterHelper.Current.DeviceCollectionPresenter.DeviceStatusChanged += new System.Action<DevicePresenter>((DevicePresenter devicePresenter) =>
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(delegate()
				{
					// Refresh rebuilds the view so that the status change shows in the list.
					PresenterHelper.Current.DeviceCollectionPresenter.DeviceCollectionView.Refresh();
				}));
			});

			// This handler runs on whatever thread changes the collection, with no Dispatcher
			// call.
			PresenterHelper.Current.DeviceCollectionPresenter.DeviceCollection.CollectionChanged +=
				new NotifyCollectionChangedEventHandler(delegate(object s, NotifyCollectionChangedEventArgs e)
				{
					ICollectionView collectionView = PresenterHelper.Current.DeviceCollectionPresenter.DeviceCollectionView;

					switch (e.Action)
					{
						case NotifyCollectionChangedAction.Add:
							if (e.NewItems != null)
							{
								// Only the first connected device among the added items becomes
								// current; the break stops the loop after it.
								for (int i = 0; i < e.NewItems.Count; i++)
								{
									DevicePresenter devicePresenter = e.NewItems[i] as DevicePresenter;
									if ((devicePresenter != null) && (devicePresenter.IsConnected))
									{
										collectionView.MoveCurrentTo(devicePresenter);
										break;
									}
								}
							}
							break;
					}

					// For any action, if the view has items but none is current, the first one is
					// selected.
					if ((!collectionView.IsEmpty) && (collectionView.CurrentPosition < 0))
					{
						collectionView.MoveCurrentToFirst();
					}
				});

		}

		private void deviceElement_Loaded(object sender, RoutedEventArgs e)
		{
			// Same fallback as the collection handler. If the source is not a collection view,
			// SelectedIndex is used instead.
			ICollectionView icollectionView = this.deviceList.ItemsSource as ICollectionView;
			if (icollectionView != null)
			{
				if ((!icollectionView.IsEmpty) && (icollectionView.CurrentPosition < 0))
				{
					icollectionView.MoveCurrentToFirst();
				}
			}
			else 
			{
				if (this.deviceList.HasItems)
				{
					this.deviceList.SelectedIndex = 0;
				}
			}
		}


		#region IPageAnimation

		public void AnimateAppear(bool fromRight = false)
		{
			PanelStoryAnimator panelStoryAnimator = new PanelStoryAnimator(this);

			panelStoryAnimator.ElementsToAnimate.Add(this.deviceList);
			panelStoryAnimator.ElementsToAnimate.Add(this.deviceMountControl);
			panelStoryAnimator.ElementsToAnimate.Add(this.activateBtn);

			panelStoryAnimator.AnimateAppear(fromRight);

			// deviceElement is not in the animated set, so it is made fully visible directly
			// before the storyboard starts.
			this.deviceElement.Opacity = 1.0;

			panelStoryAnimator.Begin();
		}
		public void AnimateDisppear()
		{
		}
		public bool AnimateOnlyChild()
		{
			return false;
		}
		#endregion


		private void activateBtn_Click(object sender, RoutedEventArgs e)
		{
			// Opens the activation page in the browser and also brings the shared activation
			// window to the front.
			ProcessHelper.SafeStartBrowserLink(LinkHelper.PrepareLink("http://www.example-app.example/activate/step1.html"));
			ActivationWindow.Current.Show();
			ActivationWindow.Current.Activate();
		}

		private void tweetBtn_Click(object sender, RoutedEventArgs e)
		{
			// Queried without calling Connect first. The total is turned into whole megabytes by
			// integer division, so 3,000,000 bytes gives 2.
			DataSize partAndTotalBytesCount = MountServiceClient.Current.GetTransferredBytesCount();

			ulong totalMegabytes = partAndTotalBytesCount.TransferredBytesOfSpaceReservation / 1024 / 1024;

			string url = string.Format("https://twitter.com/intent/tweet?text=" +
				"I checked that I can transfer about {0} {1} {2} of data %20using the BriviLin - this is awesome! &hashtags=brivilin&url=http://www.example-app.example",
				1, 7, totalMegabytes);

			ProcessHelper.SafeStartBrowserLink(url);
		}

		private void deviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.deviceList.ScrollIntoView(this.deviceList.SelectedItem);
			// Publishes the selection as the app-wide current device; the selected item must be a
			// DevicePresenter or null, or the cast throws.
			PresenterHelper.Current.CurrentDevicePresenter = (DevicePresenter)this.deviceList.SelectedItem;
		}

		void OnDeviceListContainerGeneratorStatusChanged(object sender, EventArgs e)
		{
			ItemContainerGenerator generator = sender as ItemContainerGenerator;
			// The scroll is repeated once containers are generated, because the selected item may
			// have had no container when the selection changed.
			if (generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				this.deviceList.ScrollIntoView(this.deviceList.SelectedItem);
			}
		}
	}
}
