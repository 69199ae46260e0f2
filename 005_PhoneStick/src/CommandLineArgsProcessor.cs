using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Common.Core;
using PhoneStick.MainControls;
using PhoneStick.Windows;
using MelreDex.Windows;
using System.Windows;

#if MSTORE || MSTORE_FULL
using PhoneStick.Activation;
#else
using Microsoft.Win32;
#endif

namespace PhoneStick
{
    public sealed class CommandLineArgsProcessor
    {
        public const string SelectDeviceArg = "/SelectDevice";
        public const string SettingsPageArg = "/SettingsPage";
        public const string NeedUpdateArg = "/NeedUpdate";
        public const string EnterLicenseKeyArg = "/EnterLicenseKey";

        /// <summary>
        /// Вызывать из диспетчеризатора приложения
        /// </summary>
        public static void ProcessArgs(params string[] args)
        {
            var arguments = new List<string>(args);

            var disp = App.CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Common.Core.Action)(() =>
            {
                // если открыто окно приветствия
                var winWelcome = Application.Current.MainWindow as WelcomeScreen2;
                if (winWelcome != null && !winWelcome.IsClosed)
                    return;

                var mainWin = MainWindow.Current;
                bool isMainWinOpened = mainWin != null && !mainWin.IsClosed;

                bool needActivation = false;
                if (!isMainWinOpened) // запускаемся первый раз
                {
                    try
                    {
                        needActivation = ActivationPolicy.Current.IsActivationRequited()
                            && ActivationPolicy.Current.IsActivationSupported()
                            && MelreDex.Activation.ActivationPresenter.Current.IsActivated == false;
                    }
                    catch {}
                }

                if (needActivation)
                {
                    WelcomeScreen2 win = new WelcomeScreen2();
                    win.Show();
                    win.Activate();
                    try
                    {
                        ActivationPolicy.Current.PinCheckEvent(false);
                    }
                    catch {}
                    return;
                }

                bool needUpdate = arguments.Contains(NeedUpdateArg);
                bool enterLicenseKey = arguments.Contains(EnterLicenseKeyArg);

                if (needUpdate)
                {
                    var winUpdate = InstallUpdateWindow.Current;
                    bool isUpdateWinExists = winUpdate != null;
                    if (!isUpdateWinExists)
                    {
                        winUpdate = new InstallUpdateWindow();
                        InstallUpdateWindow.Current = winUpdate;
                    }

                    if (!isUpdateWinExists && isMainWinOpened)
                    {
                        winUpdate.Owner = mainWin;
                        winUpdate.ShowDialog();
                    }
                    else
                        winUpdate.Show();

                    winUpdate.Activate();
                    return;
                }

                if (enterLicenseKey)
                {
                    ActivationWindow.Current.Show();
                    ActivationWindow.Current.Activate();
                    return;
                }

                if (!isMainWinOpened) // запускаем первый раз
                {
                    mainWin = new MainWindow();
                    Application.Current.MainWindow = mainWin;
                }

                if (arguments.Contains(SelectDeviceArg))
                {
                    mainWin.ChangeTab(TabsEnum.Devices);

                    if (arguments.Count >= 2)
                    {
                        mainWin.SelectDevice(arguments[1]);
                    }
                }
                else if (arguments.Contains(SettingsPageArg))
                {
                    if (isMainWinOpened)
                        mainWin.ChangeTab(TabsEnum.Settings);
                    else
                        mainWin.TabToLoad = TabsEnum.Settings;
                }

                if (!isMainWinOpened)
                    mainWin.Show();

                mainWin.Activate();
            }));
        }
    }
}
