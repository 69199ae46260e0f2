/*
 * Code-behind for a device's mount-point list. It exposes the bound mount list, the device's
 * visual state and the current device presenter as dependency properties. As each item grid loads
 * it plays a staggered slide-and-fade entrance, and it turns off vertical scrolling while the main
 * window's tutorial popup is shown. The most recently constructed instance can be reached through
 * Current.
 */
using Common.Core;
using Common.Core.Collections;
using MelreDex.Data;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using PhoneStick.Presenters;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PhoneStick.Controls
{
    /// <summary>
    /// Interaction logic for DeviceMountControl.xaml
    /// </summary>
    public sealed partial class DeviceMountControl : UserControl
    {
        private static DeviceMountControl current;

        public DeviceMountControl()
        {
	    this.InitializeComponent();
            // Each constructor call overwrites this, so Current refers to the last instance
            // created.
            current = this;
        }

        public static readonly DependencyProperty MountListPresenterProperty =
            DependencyProperty.Register("MountListPresenter", typeof(ObservableList<MountPointPresenter>), typeof(DeviceMountControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to Connected until a binding or a caller sets it.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty =
                    DependencyProperty.Register("VisualState", typeof(DeviceVisualState), typeof(DeviceMountControl), new UIPropertyMetadata(DeviceVisualState.Connected));

        public static readonly DependencyProperty CurrentDevicePresenterProperty =
            DependencyProperty.Register("CurrentDevicePresenter", typeof(DevicePresenter), typeof(DeviceMountControl), new UIPropertyMetadata(null));

        public static DeviceMountControl Current
        {
            get { return current; }
        }

        public ObservableList<MountPointPresenter> MountListPresenter
        {
            get { return (ObservableList<MountPointPresenter>)GetValue(DeviceMountControl.MountListPresenterProperty); }
            set { SetValue(DeviceMountControl.MountListPresenterProperty, value); }
        }

        public DeviceVisualState VisualState
        {
            get { return (DeviceVisualState)GetValue(DeviceMountControl.VisualStateProperty); }
            set { SetValue(DeviceMountControl.VisualStateProperty, value); }
        }

        public DevicePresenter CurrentDevicePresenter
        {
            get { return (DevicePresenter)GetValue(DeviceMountControl.CurrentDevicePresenterProperty); }
            set { SetValue(DeviceMountControl.CurrentDevicePresenterProperty, value); }
        }

        /// <summary>
        /// Runs once for each item grid; a grid whose DataContext is not a MountPointPresenter is
        /// left unanimated.
        /// </summary>
        private void itemGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;

            if (grid == null)
                return;

            var mountPresenter = grid.DataContext as MountPointPresenter;

            if (mountPresenter == null)
                return;

            // The item's position in MountListPresenter sets its start delay below, so the list
            // must be assigned before the items load.
            var index = MountListPresenter.IndexOf(mountPresenter);


            // Hidden first so the item stays invisible during its delay, instead of showing and
            // then fading in.
            grid.Opacity = 0;

            var list = ControlAnimationExtender.CreateAnimationList(grid);
            list.DesiredFrameRate = 100;

            // Both animations run for 400 ms: a sine-eased slide to vertical offset 0 and a
            // cubic-eased fade-in.
            var sb = list.EasingRenderTranslationSlideTo(duration: TimeSpan.FromMilliseconds(400),
                verticalDest: 0, easingFunction: new SineEase())
               .EasingFadeIn(duration: TimeSpan.FromMilliseconds(400), easingFunction: new CubicEase()).ToStoryboard(null);

            // Staggers the items by 100 ms each, so index 0 starts at once and index 3 starts
            // after 300 ms.
            sb.BeginTime = TimeSpan.FromMilliseconds((index)*100); // задержка
            sb.Begin(grid);
        }

        /// <summary>
        /// Call this once the main window exists. Each call adds another pair of handlers, which
        /// set the scroll viewer to Disabled while the tutorial popup is shown and back to Auto
        /// when it hides.
        /// </summary>
        public void AttachToEvents(MainWindow mainWindow)
        {
            mainWindow.TutorialPopupShown += (s, e1) =>
            {
                mountScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            };

            mainWindow.TutorialPopupHidden += (s, e1) =>
            {
                mountScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            };
        }
    }
}
