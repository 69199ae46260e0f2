/*
 * Drives the product-key activation window: the user types or pastes a key, DoActivate checks it
 * and submits it to the activation manager, and the manager's events report back either a licence
 * or an error code. Every outcome is expressed by setting CurrentState. The change callback
 * ChangeStateView checks the move against CanDoChange and then restyles the controls for the new
 * state. The service handlers switch state through Dispatcher.BeginInvoke, so the view is updated
 * on the window's thread whatever thread raises them. The window must be connected by
 * isItDeveloperComputer before a key can reach the service, and callers get the window through
 * Current.
 */
namespace PhoneStick.Windows;

using Common.Core;
using MelreDex;
using MelreDex.Controls;
using Common.WinInterop.Helpers;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using Common.UI.Controls;
using Common.UI.Helpers;
using PhoneStick.Services;
using ActivationClient;
using MelreDex.Activation;
using MelreDex.Mount.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using CubicEase = Common.UI.Animations.Easing.CubicEase;

public sealed partial class ActivationWindow : AdvancedWindow
{
    public enum ActivationWindowState
    {
        EnteringNumber,
        Activating,
        ErrorCode,
        SuccessCode
    }

    /// <summary>
    /// Cached instance handed out by Current; it is replaced once closed, because a closed WPF
    /// window cannot be shown again.
    /// </summary>
    private static ActivationWindow current = null;

    public static ActivationWindow Current
    {
        get
        {
            if ((current == null) || (current.IsClosed))
                current = new ActivationWindow();

            return current;
        }
    }

    /// <summary>
    /// Registered with EnteringNumber as the default and ChangeStateView as the callback. WPF calls
    /// the callback only when the value really changes, so assigning the current state again leaves
    /// the view untouched.
    /// </summary>
    public static DependencyProperty CurrentStateProperty =
		DependencyProperty.Register(
			"CurrentState",
			typeof(ActivationWindowState),
			typeof(ActivationWindow),
			new FrameworkPropertyMetadata(ActivationWindowState.EnteringNumber, ActivationWindow.ChangeStateView));

    public ActivationWindowState CurrentState
    {
        get { return (ActivationWindowState)GetValue(CurrentStateProperty); }
        set { SetValue(CurrentStateProperty, value); }
    }

    /// <summary>
    /// Code shown by the ErrorCode view. It is -1 until the first error and is kept across
    /// attempts, so a failure reported only through LicenseInfoChanged shows the last stored code.
    /// </summary>
    private int errorCode = -1;
    
    private ActivationWindow()
    {
        InitializeComponent();

        // The icon is set only on Windows 8.1 or later. Any failure to load it is ignored and
        // the default icon is kept.
        if (SystemInfo.OsVersion >= OSVersion.Windows8_1)
        {
            try
            {
                var uri = IconsAndImagesHelper.GetApplicationIconUri();
                this.Icon = BitmapFrame.Create(uri);
            }
            catch
            {
                
            }
        }

        // Replaces the box's default paste with OnPaste, which cleans the text and may start
        // activation by itself.
        DataObject.AddPastingHandler(activationKey, new DataObjectPastingEventHandler(this.OnPaste));

        // The service is queried here, so handlers are attached only if it was active when the
        // window was created; isItDeveloperComputer connects again once the service has started.
        isItDeveloperComputer();

        // Read before any activation, so the success view can still hide facebookBtn if the
        // licence was already a trial when the window opened.
        isFBTrialBeforeActivation = ActivationPresenter.Current.IsTrial_FB;
        activationKey.Focus();
    }

    /// <summary>
    /// Raised with the licence info when the service reports an activated licence.
    /// </summary>
    public event Common.Core.Action<bool, string, string, string> ActivationSuccessEvent;

    /// <summary>
    /// Connects this window to the activation and settings services if it is not connected yet;
    /// the main window calls it after it has started the service.
    /// </summary>
    public void isItDeveloperComputer()
    {
        // isConnectedToService only ever turns true here, so the two handlers are attached at most
        // once however often this is called.
        if (!isConnectedToService)
        {
            isConnectedToService = ActivationManager.Current.IsInitialized;
            if (isConnectedToService)
            {
                ActivationManager.Current.LicenseInfoChanged += new Common.Core.Action<bool, string, string, string>(this.Current_LicenseInfoChanged);
                ActivationManager.Current.ActivationErrorOccurred += new System.Action<int>(this.Current_ActivationErrorOccurred);
            }
        }
        // Unlike the service connection, the settings connection is attempted again on every call
        // and its result overwrites isConnectTSettings.
        isConnectTSettings = SettingsServiceClient.Current.Connect();
    }

    public void DoActivate()
    {
        // Normalises the key: lower case, outer spaces trimmed, then symbols stripped by
        // RemoveSymbols, so the same key typed in different styles compares equal.
        string key = activationKey.RealText.ToLower().Trim();
        key = ActivationKeyHelper.RemoveSymbols(key, false);

        if (isConnectTSettings && (key == SettingsServiceClient.Current.GetLastActivationNumber()))
        {
            // Reusing the key the settings service already reports counts as an error without
            // calling the activation service. The fixed code is resolved to text by
            // ErrorMessages.
            errorCode = 335544320;
            CurrentState = ActivationWindowState.ErrorCode;
            return;
        }

        // Set before the connection check. When there is no connection, the next lines move back
        // to EnteringNumber, which CanDoChange allows from Activating, so the box is re-enabled
        // and shown in the normal colours.
        CurrentState = ActivationWindowState.Activating;

        if (!isConnectedToService)
        {
            CurrentState = ActivationWindowState.EnteringNumber;
            return;
        }

        // The outcome is taken from the manager's events: Current_LicenseInfoChanged or
        // Current_ActivationErrorOccurred moves the window out of Activating.
        ActivationManager.Current.Activate(key, null);
    }

    private void controlBox_CloseInvoked()
    {
        this.Close();
    }

    /// <summary>
    /// DragMove needs the left mouse button held down, which is true inside this handler.
    /// </summary>
    private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        this.DragMove();
    }

    private void activateBtn_Click(object sender, RoutedEventArgs e)
    {
        DoActivate();
    }

    /// <summary>
    /// The code is stored before the state change is queued, so ChangeStateView finds it when it
    /// builds the error text.
    /// </summary>
    private void Current_ActivationErrorOccurred(int errorCode)
    {
        this.errorCode = errorCode;

        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(() =>
        {
            CurrentState = ActivationWindowState.ErrorCode;
        }));
    }

    private void Current_LicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
    {
        if (isActivated)
        {
            // _isTrial and ActivationSuccessEvent are handled on the thread that raised
            // LicenseInfoChanged; only the view switch is queued to the Dispatcher.
            _isTrial = ActivationPresenter.IsLicenseTrial(licenseType);
            if (ActivationSuccessEvent != null)
                ActivationSuccessEvent(isActivated, licenseType, licenseExpirationVersion, licenseExpirationDate);

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(() =>
            {
                CurrentState = ActivationWindowState.SuccessCode;
            }));
        }
        else
        {
            // A licence reported as not activated shows ErrorCode with whatever errorCode is
            // stored, which is -1 if no error has been reported yet.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(() =>
            {
                CurrentState = ActivationWindowState.ErrorCode;
            }));
        }
    }

    private void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        var isText = e.SourceDataObject.GetDataPresent(DataFormats.Text);
        if (!isText)
            return;

        string pasteData = e.SourceDataObject.GetData(DataFormats.Text) as string;
        // Caps the clipboard text at 50 characters before cleaning; for example, a 70-character
        // paste keeps only its first 50.
        if (pasteData.Length > 50)
            pasteData = pasteData.Substring(0, 50);

        // Because the default paste is cancelled, the cleaned text replaces the whole box rather
        // than being inserted at the caret.
        e.CancelCommand();

        pasteData = ActivationKeyHelper.RemoveSymbols(pasteData, true);
        activationKey.Text = pasteData;

        // Only a paste that cleans to exactly 23 characters submits at once; anything else waits
        // for the button or the Return key.
        if (pasteData != string.Empty && pasteData.Length == 23)
            DoActivate();
    }

    private void activationKey_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Return)
            DoActivate();
    }

    private void buyBtn_Click(object sender, RoutedEventArgs e)
    {
        ProcessHelper.SafeStartBrowserLink(LinkHelper.PrepareLink("https://www.microsoft.com/store/apps/"));
    }

    /// <summary>
    /// Any edit after an error returns to EnteringNumber, which restores the blue styling and the
    /// enabled controls.
    /// </summary>
    private void activationKey_RealTextChached(object sender, StringEventArgs e)
    {
        if (CurrentState == ActivationWindowState.ErrorCode)
            CurrentState = ActivationWindowState.EnteringNumber;
    }

    /// <summary>
    /// Allowed moves are EnteringNumber from ErrorCode or Activating, Activating from ErrorCode or
    /// EnteringNumber, ErrorCode from Activating or EnteringNumber, and SuccessCode only from
    /// Activating. No case accepts SuccessCode as the old state, so after success the view no
    /// longer changes.
    /// </summary>
    private static bool CanDoChange(ActivationWindowState oldVal, ActivationWindowState newVal)
    {
        ActivationWindowState targetState = newVal;
        switch (targetState)
        {
            case ActivationWindowState.EnteringNumber: return oldVal == ActivationWindowState.ErrorCode || oldVal == ActivationWindowState.Activating;
            case ActivationWindowState.Activating: return oldVal == ActivationWindowState.ErrorCode || oldVal == ActivationWindowState.EnteringNumber;
            case ActivationWindowState.ErrorCode: return oldVal == ActivationWindowState.Activating || oldVal == ActivationWindowState.EnteringNumber;
            case ActivationWindowState.SuccessCode: return oldVal == ActivationWindowState.Activating;
            default: return false;
        }
    }
    
    private static void ChangeStateView(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        ActivationWindow wnd = sender as ActivationWindow;
        // When CanDoChange refuses a move, only the restyling is skipped; the property already
        // holds the new value.
        if (wnd != null && CanDoChange((ActivationWindowState)e.OldValue, (ActivationWindowState)e.NewValue))
        {
            switch ((ActivationWindowState)e.NewValue)
            {
                case ActivationWindowState.EnteringNumber:
                {
                    wnd.infoText.Foreground = new BrushConverter().ConvertFromString("#00b4ff") as System.Windows.Media.Brush;
                    wnd.activationKey.BorderBrush =
                        wnd.activationKey.RealTextForeground =
                            new BrushConverter().ConvertFromString("#00b4ff") as System.Windows.Media.Brush;
                    wnd.activationKey.IsEnabled = true;
                    wnd.activationKey.Focus();
                    wnd.congratsForm.Visibility = Visibility.Hidden;
                    wnd.enterKeyForm.Visibility = Visibility.Visible;
                    wnd.animPrgrs.Visibility = Visibility.Hidden;
                    wnd.activateBtn.Content = "ACTIVATE";
				    wnd.activateBtn.IsEnabled = true;
                    wnd.buyBtn.IsEnabled = true;
                }
                break;
                
                case ActivationWindowState.Activating:
                {
                    wnd.activationKey.IsEnabled = false;
                    wnd.buyBtn.IsEnabled = false;
                    wnd.animPrgrs.Visibility = Visibility.Visible;
                    wnd.activateBtn.Content = "ACTIVATING...";
				    wnd.activateBtn.IsEnabled = false;
                }
                break;
                
                case ActivationWindowState.ErrorCode:
                {
                    wnd.infoText.Foreground = new BrushConverter().ConvertFromString("#ff0000") as System.Windows.Media.Brush;
                    // ErrorMessages turns the stored errorCode into the text shown above the key
                    // box.
                    wnd.infoText.Text = ErrorMessages.GetErrorMessage(wnd.errorCode);
                    wnd.activationKey.BorderBrush =
                        wnd.activationKey.RealTextForeground =
                            new BrushConverter().ConvertFromString("#ff0000") as System.Windows.Media.Brush;
                    wnd.activationKey.IsEnabled = true;
                    wnd.activationKey.Focus();
                    wnd.activateBtn.IsEnabled = true;
                    wnd.activateBtn.Content = "ACTIVATE";
                    wnd.buyBtn.IsEnabled = true;
                    wnd.animPrgrs.Visibility = Visibility.Hidden;
                }
                break;

                case ActivationWindowState.SuccessCode:
                {
                    // Topmost and Activate bring the window to the front so that the success view
                    // is seen.
                    wnd.Topmost = true;
                    wnd.Activate();

                    int duration = 300;
                    // Both old forms slide 20 units left and fade out over 300 ms.
                    // FillBehavior.Stop returns them to their base values afterwards, so the
                    // completion handler below hides them explicitly.
                    wnd.buttonsForm.CreateAnimationList().EasingRenderTranslationSlideTo(duration, -20, null, new CubicEase(), FillBehavior.Stop).
                        EasingFadeOut(duration, new CubicEase(), FillBehavior.Stop).Begin();
                    // Only this animation's completion swaps the forms; buttonsForm uses the same
                    // 300 ms, so both fade-outs end together.
                    wnd.enterKeyForm.CreateAnimationList().EasingRenderTranslationSlideTo(duration, -20, null, new CubicEase(), FillBehavior.Stop).
                        EasingFadeOut(duration, new CubicEase(), FillBehavior.Stop).Begin((s, ee) =>
                        {
                            if (ActivationPresenter.Current.IsTrial_FB)
                            {
                                wnd.congratsText1.Text = "PhoneStick has been started for Facebook games in TRIAL version only.";
                            }
                            
                            // The new forms start fully transparent and 20 units to the right,
                            // then slide to 0 while fading in over the same duration.
                            wnd.congratsForm.Opacity = 0;
                            wnd.congratsForm.Visibility = System.Windows.Visibility.Visible;

                            wnd.socialForm.Opacity = 0;
                            wnd.socialForm.Visibility = System.Windows.Visibility.Visible;

                            wnd.enterKeyForm.Visibility = System.Windows.Visibility.Hidden;
                            wnd.buttonsForm.Visibility = System.Windows.Visibility.Hidden;

                            wnd.congratsForm.FindOrAddRenderTransform<TranslateTransform>().X = 20;
                            wnd.socialForm.FindOrAddRenderTransform<TranslateTransform>().X = 20;
                            wnd.congratsForm.CreateAnimationList().EasingRenderTranslationSlideTo(duration, 0, null, new CubicEase(), FillBehavior.Stop).
                                EasingFadeIn(duration, new CubicEase(), FillBehavior.Stop).Begin();
                            wnd.socialForm.CreateAnimationList().EasingRenderTranslationSlideTo(duration, 0, null, new CubicEase(), FillBehavior.Stop).
                                EasingFadeIn(duration, new CubicEase(), FillBehavior.Stop).Begin();
                        });

                    // This check runs at once rather than after the animations; the button is
                    // hidden if the licence was a trial either before or after activation.
                    if (ActivationPresenter.Current.IsTrial_FB || wnd.isFBTrialBeforeActivation)
                    {
                        wnd.facebookBtn.Visibility = Visibility.Hidden;
                    }
                }
                break;
            }
        }
    }
    

    bool _isTrial;
    bool isFBTrialBeforeActivation;
    /// <summary>
    /// Becomes true only in isItDeveloperComputer. While it is false, DoActivate falls back to
    /// EnteringNumber without contacting the service.
    /// </summary>
    bool isConnectedToService;
    /// <summary>
    /// Result of the last settings Connect call; it decides whether DoActivate checks for a reused
    /// key.
    /// </summary>
    bool isConnectTSettings;

    private void tweetBtn_Click(object sender, RoutedEventArgs e)
    {
        ProcessHelper.SafeStartBrowserLink("http://twitter.com/ExampleVendor");
    }

    private void facebookBtn_Click(object sender, RoutedEventArgs e)
    {
        ProcessHelper.SafeStartBrowserLink("http://www.facebook.com/ExampleVendor");
    }
}
