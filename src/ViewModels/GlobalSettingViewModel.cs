/*
 * Backs the settings page: InitData copies the stored application settings and the current
 * language into bindable properties, and each Apply command writes one edited value back and saves
 * only when it differs from what is stored. Language and local-server changes end in a popup whose
 * callback restarts the application, while notify-icon and auto-run changes take effect at once
 * through WindowsHelper. The log upload, the version check and the update download share one
 * credential and bucket in Google Cloud Storage, and the download reads the file name that the
 * check left in _VersionModel. Each long operation holds IsBusy true until it finishes, and
 * ClickOnce deployment is queried through ApplicationDeployment only when the app is network
 * deployed.
 */
using System;
using System.Collections.ObjectModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.LocalServer;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Windows;
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Properties;

namespace SydeLix.MultiFamily.ViewModels
{
    public class GlobalSettingViewModel : BaseViewModel
    {
        public ObservableCollection<LanguageModel> Languages { get; set; }
        private LanguageModel _SelectedLang;
        public LanguageModel SelectedLang { get => _SelectedLang; set => Set(ref _SelectedLang, value); }

        /// <summary>
        /// Filled only by CheckUpdateVersion from the downloaded version JSON; DownloadNewVersion
        /// reads its Latest name, so a download needs a successful check first.
        /// </summary>
        private VersionModel _VersionModel;

        private string _Version;
        public string Version { get => _Version; set => Set(ref _Version, value); }
        private string _NewVersion;
        public string NewVersion { get => _NewVersion; set => Set(ref _NewVersion, value); }
        private bool _HasNewVersion;
        public bool HasNewVersion { get => _HasNewVersion; set => Set(ref _HasNewVersion, value); }

        /// <summary>
        /// Credential JSON and bucket name shared by the log upload, the version check and the
        /// update download.
        /// </summary>
        private readonly string sKey = "<GOOGLE_SERVICE_ACCOUNT_JSON>";
        private readonly string sBucket = "app-updates.example";

        private string _Device;
        /// <summary>
        /// Device, Ip and Port setters trim input and turn null into an empty string, so " 8080 "
        /// is kept and later stored as "8080", and the comparison in OnExcute_ApplySystemCommand
        /// sees trimmed values.
        /// </summary>
        public string Device { get => _Device; set => Set(ref _Device, (value ?? "").Trim()); }
        private string _Ip;
        public string Ip { get => _Ip; set => Set(ref _Ip, (value ?? "").Trim()); }
        private string _Port;
        public string Port { get => _Port; set => Set(ref _Port, (value ?? "").Trim()); }
        private bool _ServerMode;
        public bool ServerMode { get => _ServerMode; set => Set(ref _ServerMode, value); }
        private bool _TimeSetting;
        public bool TimeSetting { get => _TimeSetting; set => Set(ref _TimeSetting, value); }
        private bool _OraclePms;
        public bool OraclePms { get => _OraclePms; set => Set(ref _OraclePms, value); }
        private bool _Kiosk;
        public bool Kiosk { get => _Kiosk; set => Set(ref _Kiosk, value); }

        private bool _OverwritePreviousBooking;
        public bool OverwritePreviousBooking { get => _OverwritePreviousBooking; set => Set(ref _OverwritePreviousBooking, value); }

        private bool _selectCommonDoors;
        public bool SelectCommonDoors { get => _selectCommonDoors; set => Set(ref _selectCommonDoors, value); }

        private bool _NotifyIcon;
        public bool NotifyIcon { get => _NotifyIcon; set => Set(ref _NotifyIcon, value); }

        private bool _AutoRun;
        public bool AutoRun { get => _AutoRun; set => Set(ref _AutoRun, value); }

        /// <summary>
        /// Loads every bound field from stored settings and clears the update state; ServerMode
        /// must be loaded before the final call, which replaces Ip with the local server address
        /// when server mode is on.
        /// </summary>
        public override void InitData()
        {
            Languages = LanguageManager.Instance.SupportLanguages;
            SelectedLang = LanguageManager.Instance.GetCurrentLanguageModel();

            Version = Global.Version;

            Ip = Properties.Settings.Default.Ip;
            Port = Properties.Settings.Default.Port;
            Device = Properties.Settings.Default.Device;
            ServerMode = Properties.Settings.Default.ServerMode;
            Kiosk = Properties.Settings.Default.Kiosk;
            NotifyIcon = Properties.Settings.Default.NotifyIcon;
            AutoRun = Properties.Settings.Default.AutoRun;
            OraclePms = Properties.Settings.Default.OraclePms;
            TimeSetting = Properties.Settings.Default.TimeSetting;
            SelectCommonDoors = Properties.Settings.Default.SelectCommonDoors;
            OverwritePreviousBooking = Properties.Settings.Default.OverwritePreviousBooking;

            NewVersion = string.Empty;
            HasNewVersion= false;

            OnExcute_ApplyServerMode();
        }

        #region " Command "

        private ICommand _ApplyLangCommand;
        public ICommand ApplyLangCommand => _ApplyLangCommand ?? (_ApplyLangCommand = new RelayCommand(OnExcuteApplyLangCommand));
        private void OnExcuteApplyLangCommand()
        {
            // A missing selection falls back to the first supported language; First throws if that
            // list is empty.
            if (_SelectedLang == null) _SelectedLang = LanguageManager.Instance.SupportLanguages.First();

            // Nothing happens when the chosen culture already matches the stored one, so no
            // restart is offered.
            if (Properties.Settings.Default.Language == SelectedLang.CultureString) return;

            LanguageManager.Instance.SetCurrenLanguageCode(SelectedLang);
            // The popup is given a callback that restarts the application and returns true.
            PopupManager.Instance.ShowMessage(Resources.LanguageChanged, Resources.LanguageComplete, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, () => { RestartApplication(); return true; });
        }

        private ICommand _ApplySystemCommand;
        public ICommand ApplySystemCommand => _ApplySystemCommand ?? (_ApplySystemCommand = new RelayCommand(OnExcute_ApplySystemCommand));
        private void OnExcute_ApplySystemCommand()
        {
            // Returns early only when all four values equal the stored ones; any single change
            // stops the local server, saves and offers a restart.
            if (Properties.Settings.Default.Ip == Ip && 
                Properties.Settings.Default.Port == Port && 
                Properties.Settings.Default.Device == Device && 
                Properties.Settings.Default.ServerMode == ServerMode) return;

            // The local server is stopped before any of its settings are written.
            LocalServerManager.Instance.Stop();

            if (!ServerMode /*서버모드가 아닐때만 IP 변경 함*/) Properties.Settings.Default.Ip = Ip;
            // Port, Device and ServerMode are saved in both modes; Ip is not saved in server mode
            // because the field then holds the local address set by OnExcute_ApplyServerMode.
            Properties.Settings.Default.Port = Port;
            Properties.Settings.Default.Device = Device;
            Properties.Settings.Default.ServerMode = ServerMode;
            Properties.Settings.Default.Save();

            PopupManager.Instance.ShowMessage(Resources.LocalServerChanged, Resources.LocalServerComplete, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, () => { RestartApplication(); return true; });
        }
        
        private ICommand _UpdateCommand;
        public ICommand UpdateCommand => _UpdateCommand ?? (_UpdateCommand = new RelayCommand(OnExcute_UpdateCommand));
        /// <summary>
        /// async void: runs only when online and HasNewVersion is true; InitData clears that flag
        /// and CheckUpdateVersion sets it.
        /// </summary>
        private async void OnExcute_UpdateCommand()
        {
            if (NetworkStatusManager.Instance.IsOnline && HasNewVersion)
            {
                var path = await DownloadNewVersion();
                // A null path means the download failed and its error popup was already shown; on
                // success the downloaded file is started and this process exits with code 0.
                if (path != null)
                {
                    Process.Start(path);
                    Environment.Exit(0);
                }
            }
        }

        private ICommand _ApplyTimeSetting;
        public ICommand ApplyTimeSetting => _ApplyTimeSetting ?? (_ApplyTimeSetting = new RelayCommand(OnExcute_ApplyTimeSetting));
        private void OnExcute_ApplyTimeSetting()
        {
            // TimeSetting, OraclePms and Kiosk each write and save only when the edited value
            // differs from the stored one.
            if (Properties.Settings.Default.TimeSetting != TimeSetting)
            {
                Properties.Settings.Default.TimeSetting = TimeSetting;
                Settings.Default.Save();
            }
        }

        private ICommand _ApplyOraclePms;
        public ICommand ApplyOraclePms => _ApplyOraclePms ?? (_ApplyOraclePms = new RelayCommand(OnExcute_ApplyOraclePms));
        private void OnExcute_ApplyOraclePms()
        {
            if (Properties.Settings.Default.OraclePms != OraclePms)
            {
                Properties.Settings.Default.OraclePms = OraclePms;
                Settings.Default.Save();
            }
        }

        private ICommand _ApplyServerMode;
        public ICommand ApplyServerMode => _ApplyServerMode ?? (_ApplyServerMode = new RelayCommand(OnExcute_ApplyServerMode));
        private void OnExcute_ApplyServerMode()
        {
            // In server mode the Ip field shows LocalServerManager's local address instead of the
            // stored Ip; switching back restores the stored value.
            if (ServerMode)
            {
                Ip = LocalServerManager.Instance._LocalIp;
            }
            else
            {
                Ip = Properties.Settings.Default.Ip;
            }
        }
        private ICommand _ApplyKiosk;
        public ICommand ApplyKiosk => _ApplyKiosk ?? (_ApplyKiosk = new RelayCommand(OnExcute_ApplyKiosk));
        private void OnExcute_ApplyKiosk()
        {
            if (Properties.Settings.Default.Kiosk != Kiosk)
            {
                Properties.Settings.Default.Kiosk = Kiosk;
                Settings.Default.Save();
            }
        }

        private ICommand _applyCommonDoorsSetting;
        public ICommand ApplyCommonDoorsSetting => _applyCommonDoorsSetting ?? (_applyCommonDoorsSetting = new RelayCommand(OnExecute_ApplyCommonDoorsSetting));

        private void OnExecute_ApplyCommonDoorsSetting()
        {
            // Same compare-then-save pattern; an unchanged value returns without saving.
            if (Properties.Settings.Default.SelectCommonDoors == SelectCommonDoors) return;

            Properties.Settings.Default.SelectCommonDoors = SelectCommonDoors;
            Properties.Settings.Default.Save();
        }

        private ICommand _applyOverwritePreviousBookingSetting;
        public ICommand ApplyOverwritePreviousBooking => _applyOverwritePreviousBookingSetting ?? (_applyOverwritePreviousBookingSetting = new RelayCommand(OnExecute_ApplyOverwritePreviousBookingSetting));

        private void OnExecute_ApplyOverwritePreviousBookingSetting()
        {
            if (Properties.Settings.Default.OverwritePreviousBooking == OverwritePreviousBooking) return;

            Properties.Settings.Default.OverwritePreviousBooking = OverwritePreviousBooking;
            Properties.Settings.Default.Save();
        }

        private ICommand _applyNotifyIcon;
        public ICommand ApplyNotifyIcon => _applyNotifyIcon ?? (_applyNotifyIcon = new RelayCommand(OnExecute_ApplyNotifyIcon));

        private void OnExecute_ApplyNotifyIcon()
        {
            if (Properties.Settings.Default.NotifyIcon == NotifyIcon) return;

            Properties.Settings.Default.NotifyIcon = NotifyIcon;
            Properties.Settings.Default.Save();

            // After saving, the change is applied at once through WindowsHelper, with no restart.
            WindowsHelper.SetupNotifyIcon(NotifyIcon);
        }

        private ICommand _applyAutoRun;
        public ICommand ApplyAutoRun => _applyAutoRun ?? (_applyAutoRun = new RelayCommand(OnExecute_ApplyAutoRun));

        private void OnExecute_ApplyAutoRun()
        {
            if (Properties.Settings.Default.AutoRun == AutoRun) return;

            Properties.Settings.Default.AutoRun = AutoRun;
            Properties.Settings.Default.Save();

            // Applied immediately like the notify icon, after the setting is saved.
            WindowsHelper.SetupAutoRun(AutoRun);
        }

        private ICommand _LogUploadCommand;
        public ICommand LogUploadCommand => _LogUploadCommand ?? (_LogUploadCommand = new RelayCommand(Execute_LogUploadCommandAsync));
        /// <summary>
        /// Uploads every file of the log folder to the update bucket under _Log/; a storage
        /// service that can't be reached ends in the service-error popup.
        /// </summary>
        private async void Execute_LogUploadCommandAsync()
        {
            // IsBusy stays true for the whole upload and is reset in finally on success or
            // failure.
            IsBusy = true;
            try
            {
                // With STORAGE_EMULATOR_HOST set, the client sends to that host without credentials; otherwise it signs in with sKey.
                var storageClient = await new Google.Cloud.Storage.V1.StorageClientBuilder { JsonCredentials = sKey, EmulatorDetection = Google.Api.Gax.EmulatorDetection.EmulatorOrProduction }.BuildAsync();

                // Each file becomes object _Log/{AppType}/{machine name}/{file name}, so a later
                // upload of the same name replaces that object. The first failing file ends the
                // loop: files sent before it remain and the rest are skipped.
                foreach (var path in Directory.GetFiles(L.LogFolder))
                {
                    // The logger keeps today's file open, so it is read with shared access.
                    using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        await storageClient.UploadObjectAsync(sBucket, $"_Log/{Global.AppType}/{Environment.MachineName}/{Path.GetFileName(path)}", "text/plain", file);
                    }
                }
                PopupManager.Instance.ShowMessage(Resources.LogUploadSuccess, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, $"LogUpload: {e}");
                PopupManager.Instance.ShowMessage(Resources.ErrorService, null, Enums.PopupType.WARN, Enums.PopupBoxButton.CLOSE, null);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        /// <summary>
        /// Logs, calls App.ReleaseMutex before Forms Application.Restart starts a new process, and
        /// then shuts down the WPF application.
        /// </summary>
        private static void RestartApplication()
        {
            L.Info(L.T.APP, "Restart Application");
            App.ReleaseMutex();

            System.Windows.Forms.Application.Restart();
            System.Windows.Application.Current.Shutdown();
        }

        #region Update



        /// <summary>
        /// Uses the version JSON cached in settings and refreshes it from _Update/{AppType}.json
        /// when none is stored or the last fetch is over 12 hours old; e.g. Updated at 10:00 and
        /// now 23:00 gives 13 hours, so it downloads again, while 21:00 reuses the cached text.
        /// </summary>
        [Obsolete("ClickOnce 배포 방식으로 변경됨.")]
        private async void CheckUpdateVersion()
        {
            IsBusy = true;
            try
            {
                var now = DateTime.Now;

                var ver_info = Properties.Settings.Default.Version;
                var date_info = Properties.Settings.Default.Updated;
                var diff = now - date_info;

                if (string.IsNullOrWhiteSpace(ver_info) || diff.TotalHours > 12)
                {
                    var cssCredential = Google.Apis.Auth.OAuth2.GoogleCredential.FromJson(sKey);
                    var storageClient = Google.Cloud.Storage.V1.StorageClient.Create(cssCredential);

                    var stream = new MemoryStream();
                    await storageClient.DownloadObjectAsync(sBucket, "_Update/" + Global.AppType + ".json", stream);
                    // The stream is rewound after the download so the reader starts at the first
                    // byte.
                    stream.Position = 0;
                    ver_info = await (new StreamReader(stream)).ReadToEndAsync();

                    Properties.Settings.Default.Version = ver_info;
                    Properties.Settings.Default.Updated = now;
                    Properties.Settings.Default.Save();
                }

                _VersionModel = ServerManager.JsonDeserialize<VersionModel>(ver_info);
                // CheckUpdate compares against the running Version; NewVersion is formatted even
                // when HasNewVersion comes out false.
                HasNewVersion = _VersionModel.CheckUpdate(Version);
                NewVersion = string.Format(Resources.NewVersion, _VersionModel.Version);
                L.Info(L.T.APP, $"CheckUpdateVersion : {_VersionModel.Version}, {_VersionModel.Latest}");
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, $"CheckUpdateVersion: {e}");
                PopupManager.Instance.ShowMessage(Resources.ErrorService, null, Enums.PopupType.WARN, Enums.PopupBoxButton.CLOSE, null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Downloads _Update/{Latest} into the update folder and returns the file's path, or null
        /// after logging and showing the service-error popup on any failure.
        /// </summary>
        [Obsolete("ClickOnce 배포 방식으로 변경됨.")]
        private async System.Threading.Tasks.Task<string> DownloadNewVersion()
        {
            IsBusy = true;
            FileStream file = null;
            try
            {
                var cssCredential = Google.Apis.Auth.OAuth2.GoogleCredential.FromJson(sKey);
                var storageClient = Google.Cloud.Storage.V1.StorageClient.Create(cssCredential);
                
                if (!System.IO.Directory.Exists(Global.UPDATE_PATH_PREFIX))
                {
                    System.IO.Directory.CreateDirectory(Global.UPDATE_PATH_PREFIX);
                }

                var updateDir = Path.GetFullPath(Global.UPDATE_PATH_PREFIX);
                // The check rejects a Latest name that resolves outside the folder. With folder
                // C:\App\Update the prefix is C:\App\Update\, which accepts setup.exe but refuses
                // ..\setup.exe, resolved to C:\App\setup.exe; the added separator also stops
                // C:\App\Update2\x from matching.
                var updateDirPrefix = updateDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var updateFile = Path.GetFullPath(Path.Combine(updateDir, _VersionModel.Latest));
                if (!updateFile.StartsWith(updateDirPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"Invalid update file name: {_VersionModel.Latest}");
                }

                file = new FileStream(updateFile, FileMode.Create, FileAccess.Write);
                await storageClient.DownloadObjectAsync(sBucket, "_Update/" + _VersionModel.Latest, file);
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, $"DownloadNewVersion: {e}");
                PopupManager.Instance.ShowMessage(Resources.ErrorService, null, Enums.PopupType.WARN, Enums.PopupBoxButton.CLOSE, null);
                return null;
            }
            finally
            {
                // finally closes the file before the return reads its Name, which gives the path
                // the stream was opened with.
                file?.Close();
                IsBusy = false;
            }

            return file?.Name;
        }


        private void InstallUpdateSyncWithInfo()
        {
        }

        /// <summary>
        /// Check for any updates to the application and start the update if one is available.
        /// </summary>
        private static void _CheckForClickOnceDetailedUpdate()
        {
            // Does nothing unless running as a network-deployed ClickOnce application.
            if (!ApplicationDeployment.IsNetworkDeployed) return;

            var currentDeployment = ApplicationDeployment.CurrentDeployment;
            System.ApplicationIdentity appId = new System.ApplicationIdentity(currentDeployment.UpdatedApplicationFullName);

            // Create a permission set then create a new ApplicationTrust object
            var pset = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted);
            var appTrust = new System.Security.Policy.ApplicationTrust(appId)
            {
                DefaultGrantSet = new System.Security.Policy.PolicyStatement(pset),
                IsApplicationTrustedToRun = true,
                Persist = true
            };

            // And finally add the application trust to the current user's application trust collection
            System.Security.Policy.ApplicationSecurityManager.UserApplicationTrusts.Add(appTrust);

            // An available update shows a popup and starts UpdateAsync without waiting; otherwise
            // the service-error warning is shown. Exceptions reach the caller, where
            // SafeCheckForClickOnceDetailedUpdate logs them.
            var Info = currentDeployment.CheckForDetailedUpdate();
            if (Info.UpdateAvailable)
            {
                PopupManager.Instance.ShowMessage("Update Available", null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                currentDeployment.UpdateAsync();
            }
            else
            {
                PopupManager.Instance.ShowMessage(Resources.ErrorService, null, Enums.PopupType.WARN, Enums.PopupBoxButton.CLOSE, null);
            }
        }

        /// <summary>
        /// Calls _CheckForClickOnceDetailedUpdate() and logs any error it raises.
        /// </summary>
        private void SafeCheckForClickOnceDetailedUpdate()
        {
            try
            {
                _CheckForClickOnceDetailedUpdate();
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, $"ApplicationDeployment: {ex}");
            }
        }


        /// <summary>
        /// Returns true in both branches; when network deployed it also starts an asynchronous
        /// ClickOnce update check and returns without waiting for it.
        /// </summary>
        public bool CheckCurrentVersion()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                var ad = ApplicationDeployment.CurrentDeployment;
                var ver = ad.CurrentVersion;  // "1.2.3.4"
                var oldTime = ad.TimeOfLastUpdateCheck;
                ad.CheckForUpdateAsync();
                return true;
            }

            return true;
        }

        #endregion
    }
}
