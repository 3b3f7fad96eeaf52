using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.LocalServer;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Windows;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace SydeLix.MultiFamily
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private string AppConfigurationFile
        {
            get
            {
                var appConfigFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                return appConfigFile.FilePath;
            }

        }

        /// <summary>
        /// AppId = BB2FF1D1-0707-4730-918A-2DAC83A8B31D
        /// 중복실행 방지 (https://stackoverflow.com/questions/13125433/allow-only-single-instance-of-a-program/13131043#13131043)
        /// </summary>
        private static Mutex? _Mutex = null;

        static App()
        {
            _Mutex = new Mutex(true, Global.ApplicationId, out bool created);
            
            if (created == false)
            {
                // No Application exists yet in the static constructor: the message shows without an
                // owner, and the process then ends here.
                PopupManager.Instance.ShowMessage(SydeLix.MultiFamily.Properties.Resources.ApplicationAlreadyRunning, SydeLix.MultiFamily.Properties.Resources.NoticeTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, () =>
                {
                    Environment.Exit(0);
                    return true;
                });
            }
            else
            {
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
        }

        /// <summary>
        /// 프로그램 시작
        /// </summary>
        /// <param name="e"></param>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            StartAppCenter();

            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            L.Initialize();

            UserConfigHelper.MigrationUserConfigIfNeeded(Settings.Default);

            if (string.IsNullOrWhiteSpace(Settings.Default.Language))
            {
                Settings.Default.Language = Thread.CurrentThread.CurrentCulture.Name;     // en-US
                Settings.Default.Save();
            }

            Thread.CurrentThread.CurrentCulture = new CultureInfo(Settings.Default.Language);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.Language);

            SplashWindow splash = new SplashWindow();
            splash.CloseCompleted += Splash_CloseComplected;
            splash.Show();

            L.Info(L.T.APP, $"AppConfigurationFile: {AppConfigurationFile}");
            L.Info(L.T.APP, $"Settings.Default.Update: {Settings.Default.Update}");

            // 10. 업그레이드 할 필요가 있다면 업그레이드
            if (Settings.Default.Update)
            {
                Settings.Default.Upgrade();
                Settings.Default.Update = false;
                Settings.Default.Save();
            }

            L.Info(L.T.APP, "DeleteOldDbFile ...");
            DbManager.DeleteOldDbFile(10);
            DbManager.Instance.CreateDB(Settings.Default.DbFileDate);

            if (await DbManager.Instance.IsSettingsRecordExist() == false)
            {
                await DbManager.Instance.UpSertSettings(Settings.Default);
            }

            await DbManager.Instance.GetSettings(Settings.Default);

            L.Info(L.T.APP, $"Settings.Default.IsAutoLogin: {Settings.Default.IsAutoLogin}");
            if (!Settings.Default.IsAutoLogin)
                return;

            string configFilePath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            L.Info(L.T.APP, $"Configuration.FilePath: {configFilePath}");
        }
        protected override async void OnExit(ExitEventArgs e)
        {
            bool result = await DbManager.Instance.UpSertSettings(Settings.Default);
            L.Info(L.T.APP, $"[DbManager] UpSertSettings(result: {result})");

            CardModuleManager.Dispose();
            LocalServerManager.Instance.Stop();

            base.OnExit(e);
        }

        private void Splash_CloseComplected()
        {
            Current.MainWindow = new MainWindow();
            Current.MainWindow.Show();
        }

        public static void ReleaseMutex()
        {
            try
            {
                _Mutex?.ReleaseMutex();
                _Mutex?.Dispose();
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
            }
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            L.Error(L.T.APP, e.Exception.ToString());

            Dictionary<string, string> properties = new Dictionary<string, string> {
                            { "LocalServer.Ip", Settings.Default.Ip },
                            { "LocalServer.Port", Settings.Default.Port },
                            { "StackTrace",  e.Exception.StackTrace } };
            Crashes.TrackError(e.Exception, properties);

            PopupManager.Instance.ShowError();
        }

        private void StartAppCenter()
        {
#if RELEASE
            // AppCenter 국가 코드 설정 후 시작
            AppCenter.SetCountryCode(RegionInfo.CurrentRegion.TwoLetterISORegionName);
            AppCenter.Start("APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
#endif
        }
    } //class
} //namespace
