/*
 * Welcome window that plays a staged intro animation once its content has rendered, then offers
 * buttons to start a trial or buy, and on closing creates a MainWindow and makes it the
 * application's main window. The intro is a chain of completion callbacks: two labels slide in,
 * all first labels fade out, the phone image scales in and slides left, and then
 * ChooseFisrtScreenAnimation shifts the grid and reveals the text blocks, buttons and registration
 * label one after another. The window closes from the trial button or, when inside an operation
 * workspace, from an activation change to a non-trial license.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Common.UI.Controls;
using Common.UI.Helpers;
using Common.WinInterop.Helpers;

using Common.UI.Animations;
using Common.UI.Animations.Easing;
using Common.Core;
using MelreDex.Activation;
using ActivationClient;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using CircleEase = Common.UI.Animations.Easing.CircleEase;
using ElasticEase = Common.UI.Animations.Easing.ElasticEase;

namespace PhoneStick.Windows
{
    public sealed partial class WelcomeScreen2 : AdvancedWindow
    {
        /// <summary>
        /// Assigned in the closing handler, so it holds the MainWindow that replaces this window.
        /// </summary>
        private MainWindow mainWindow;

        public WelcomeScreen2()
        {
            InitializeComponent();

            // The icon is set only on systems older than Windows 8.1; any failure while loading it
            // is ignored and the window keeps its default icon.
            if (SystemInfo.OsVersion < OSVersion.Windows8_1)
            {
                try
                {
                    var bmpUrl = IconsAndImagesHelper.GetApplicationIconUri();
                    Icon = BitmapFrame.Create(bmpUrl);
                }
                catch
                {
                }
            }

            ConnectToActivationService();
        }

        /// <summary>
        /// Static, so a single ease instance is shared by every animation in this class.
        /// </summary>
        private static CircleEase animEase = new CircleEase();

        private void ConnectToActivationService()
        {
            if (DemoHelper.ShellActivation.IsInsideOperationWorkspace)
            {
                ActivationManager.Current.LicenseInfoChanged += OnApplicationActivationChanged;
            }
        }

        /// <summary>
        /// Only an activated license that is not a trial closes the window; Close is queued on the
        /// application dispatcher, and the resulting close goes through the closing handler that
        /// opens MainWindow.
        /// </summary>
        private void OnApplicationActivationChanged(bool activated, string licenseType, string detail1, string detail2)
        {
            if (activated && !ActivationPresenter.IsLicenseTrial(licenseType))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(Close));
            }
        }

        /// <summary>
        /// The elapsed-demo check runs before MainWindow is constructed, so the trial-expired flag
        /// and RunSignaturePasser both happen before the new window is created and shown.
        /// </summary>
        void welcomeElement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DemoHelper.IsTimeElapsed)
            {
                DemoHelper.IsTrialExpiredWindowRequired = true;
                DemoHelper.RunSignaturePasser(true);
            }

            mainWindow = new MainWindow();
            Application.Current.MainWindow = mainWindow;
            // The flag is set before Show so the new window already carries it when it is
            // displayed.
            mainWindow.isFromWelcomeScreen = true;
            mainWindow.Show();
        }

        private void startFreeTrialBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing is all that is needed here, because the closing handler then opens
            // MainWindow.
            Close();
        }

        private void buyNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The activation window is shown and brought forward whether or not the browser link
            // could be started.
            bool toBrowse = ProcessHelper.SafeStartBrowserLink(AppModeHelper.Current.BuyLink);
            ActivationWindow.Current.Show();
            ActivationWindow.Current.Activate();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Base delay in milliseconds: the first label starts after 200 ms and the second after
            // 200 + 350 = 550 ms, so they arrive staggered.
            int i = 200;
            // Both labels start 120 units to the right, so sliding X to 0 moves them left into
            // place.
            this.firstPageLbl1.FindOrAddRenderTransform<TranslateTransform>().X = 120d;
            this.firstPageLbl2.FindOrAddRenderTransform<TranslateTransform>().X = 120d;

            TimelineList timeLine = new TimelineList()
                                    .Wait(i, FillBehavior.HoldEnd)
                                    .CombineSequantial(firstPageLbl1.CreateAnimationList()
                                                                    .EasingRenderTranslationSlideTo(400, 0d, null, animEase)
                                                                    .LinearFadeIn(400, FillBehavior.HoldEnd));
            timeLine.ContainingObject = this;
            var remaininTimeline = timeLine.Begin();

            timeLine = new TimelineList()
                      .Wait(i + 350, FillBehavior.HoldEnd)
                      .CombineSequantial(firstPageLbl2.CreateAnimationList()
                                                      .EasingRenderTranslationSlideTo(400, 0d, null, animEase)
                                                      .LinearFadeIn(400, FillBehavior.HoldEnd));
            timeLine.ContainingObject = this;
            // Every later step waits for the previous timeline's completion callback; the captured
            // timeLine variable is reassigned in each callback right before Begin, so each Begin
            // starts the list that was just built.
            remaininTimeline = timeLine.Begin((s1, e1) =>
            {
                // After the second label finishes, the labels stay visible for 1500 ms and then
                // fade out together over 300 ms.
                timeLine = new TimelineList()
                          .Wait(1500, FillBehavior.HoldEnd)
                          .CombineSequantial(firstLabels.CreateAnimationList()
                                                        .LinearFadeOut(300, FillBehavior.HoldEnd));
                timeLine.ContainingObject = this;
                timeLine.Begin((s2, e2) =>
                {
                    // The phone image scales to 1 with a strong elastic ease (one oscillation,
                    // springiness 10) while fading in over 250 ms.
                    timeLine = new TimelineList()
                              .CombineSequantial(iphoneStep1Img.CreateAnimationList()
                                                               .EasingRenderScaleTo(750, 1d, 1d, new ElasticEase { Oscillations = 1, Springiness = 10d })
                                                               .LinearFadeIn(250, FillBehavior.HoldEnd));
                    timeLine.ContainingObject = this;
                    timeLine.Begin((ss, ee) =>
                    {
                        // The image slides to X -215 over 800 ms; the Y argument is null here,
                        // while the later slide in ChooseFisrtScreenAnimation passes 90.
                        iphoneStep1Img.CreateAnimationList(this)
                                      .EasingRenderTranslationSlideTo(800, -215d, null, animEase)
                                      .Begin((sss, eee) =>
                                      {
                                          firstPageLbl3.CreateAnimationList(this)
                                                       .EasingFadeIn(850, animEase)
                                                       .Begin();
                                          // This starts while the third label is still fading in,
                                          // not after its fade completes.
                                          ChooseFisrtScreenAnimation();
                                      });
                    });
                });
            });
        }

        /// <summary>
        /// Three timelines start together, each waiting 1500 ms and then running for 600 ms: the
        /// grid margin slides toward 0, -372, 0, 0, the phone image moves to -215, 90 and the third
        /// label to 0, 180. Only the third label's completion drives the reveals that follow.
        /// </summary>
        private void ChooseFisrtScreenAnimation()
        {
            // A softer elastic ease than the phone-image scale (springiness 3.6 instead of 10),
            // used for every element that is revealed below.
            ElasticEase elasticEase = new ElasticEase
            {
                Oscillations = 1,
                Springiness = 3.6
            };

            TimelineList timeLine = new TimelineList()
                .Wait(1500, FillBehavior.HoldEnd)
                .CombineSequantial(
                this.mainGrid.CreateAnimationList(this)
                .EasingMarginSlideTo(600, 0d, -372d, 0d, 0d, animEase));
                timeLine.ContainingObject = this;
            var remaininTimeline = timeLine.Begin();

            timeLine = new TimelineList()
               .Wait(1500, FillBehavior.HoldEnd)
               .CombineSequantial(
               iphoneStep1Img.CreateAnimationList(this)
               .EasingRenderTranslationSlideTo(600, -215d, 90, animEase));
                timeLine.ContainingObject = this;
            remaininTimeline = timeLine.Begin();

            timeLine = new TimelineList()
                .Wait(1500, FillBehavior.HoldEnd)
                .CombineSequantial(
                firstPageLbl3.CreateAnimationList(this)
                .EasingRenderTranslationSlideTo(600, 0, 180, animEase));
                timeLine.ContainingObject = this;
            remaininTimeline = timeLine.Begin((s1, e1) =>
            {
                // Each revealed element is first pushed 25 units down, then springs to Y 0 while
                // fading in. Block1 waits 250 ms and block2 waits 1300 ms from the same moment, so
                // block2 starts about 1050 ms after block1. The trial button follows block1's
                // completion, and the buy button follows block2's.
                block1.FindOrAddRenderTransform<TranslateTransform>().Y = 25d;
                timeLine = new TimelineList()
                    .Wait(250, FillBehavior.HoldEnd)
                    .CombineSequantial(
                    block1.CreateAnimationList()
                    .EasingRenderTranslationSlideTo(350, null, 0d, elasticEase)
                    .LinearFadeIn(250, FillBehavior.HoldEnd));
                timeLine.ContainingObject = this;
                timeLine.Begin((s2, e2) =>
                {
                    startFreeTrialBtnBorder.FindOrAddRenderTransform<TranslateTransform>().Y = 25d;
                    timeLine = new TimelineList()
                        .CombineSequantial(
                        startFreeTrialBtnBorder.CreateAnimationList()
                        .EasingRenderTranslationSlideTo(350, null, 0d, elasticEase)
                        .LinearFadeIn(250, FillBehavior.HoldEnd));
                    timeLine.ContainingObject = this;
                    timeLine.Begin();
                });

                block2.FindOrAddRenderTransform<TranslateTransform>().Y = 25d;
                timeLine = new TimelineList()
                    .Wait(1300, FillBehavior.HoldEnd)
                    .CombineSequantial(
                    block2.CreateAnimationList()
                    .EasingRenderTranslationSlideTo(350, null, 0d, elasticEase)
                    .LinearFadeIn(250, FillBehavior.HoldEnd));
                timeLine.ContainingObject = this;
                timeLine.Begin((s2, e2) =>
                {
                    buyNowBtnBorder.FindOrAddRenderTransform<TranslateTransform>().Y = 25d;
                    timeLine = new TimelineList()
                        .CombineSequantial(
                        buyNowBtnBorder.CreateAnimationList()
                        .EasingRenderTranslationSlideTo(350, null, 0d, elasticEase)
                        .LinearFadeIn(250, FillBehavior.HoldEnd));
                    timeLine.ContainingObject = this;
                    timeLine.Begin((s3, e3) =>
                    {
                        // The registration-number label fades in last, only after the buy button
                        // has finished its reveal.
                        timeLine = new TimelineList()
                            .CombineSequantial(
                            enterRegNumberLbl.CreateAnimationList()
                            .LinearFadeIn(250, FillBehavior.HoldEnd));
                        timeLine.ContainingObject = this;
                        timeLine.Begin();
                    });
                });
            });
        }

        /// <summary>
        /// The requested navigation is not followed; the link only shows and activates the
        /// activation window.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ActivationWindow.Current.Show();
            ActivationWindow.Current.Activate();
        }
    }
}
