/*
 * Follows the sign-in, sign-up, terms, password, language, staging, local-server, option and
 * log-upload jobs by making the same view-model commands, ServerManager requests, DbManager calls
 * and Settings writes that the screens make, then checks the local database, the persisted
 * settings and the server's replies. SignInAsLoginPage is the shared setup for the account tests:
 * it signs in against the server, stores the session locally and writes the login settings. View
 * models come from SimpleIoc's default container after the constructor has run Init and built a
 * ViewModelLocator. Settings.Default, the UI culture, environment variables and the local server
 * are static and outlive a test, so each test that changes them restores them in a finally block.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Google.Api.Gax;
using Google.Cloud.Storage.V1;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.LocalServer;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;
using Xunit;
using static SydeLix.MultiFamily.Tests.ApiFixture;

// The sign-in, account and settings screens' jobs, at the highest layer that runs under Mono.
// LoginViewModel can't be loaded here (its Visibility field is a PresentationCore type), and every
// command that sets IsBusy (MainViewModel.IsLoading names Application) or shows a popup
// (PopupManager holds window fields) stops there; those jobs are followed through the calls the
// view model makes, as it makes them. WebJobsTests.AccountJobs already covers the ServerManager
// calls themselves.
namespace SydeLix.MultiFamily.Tests
{
    /// <summary>
    /// In xUnit, tests in the same named collection never run in parallel with each other, which
    /// matters here because every test writes Settings.Default and the static managers.
    /// </summary>
    [Collection("local")]
    public class AccountScreensTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Init and the locator's construction run
        /// before every test; the locator object is not kept, and view models are read from
        /// SimpleIoc.Default afterwards.
        /// </summary>
        public AccountScreensTests()
        {
            Init();
            new ViewModelLocator();
        }

        /// <summary>
        /// SimpleIoc hands back its one default instance of a type, so repeated calls within a test
        /// give the same view model.
        /// </summary>
        static T Vm<T>() where T : class => SimpleIoc.Default.GetInstance<T>();

        /// <summary>The commands are async void: waits for what they set.</summary>
        static async Task Until(Func<bool> done)
        {
            // Polls every 50 ms up to 200 times, about ten seconds; the final assert makes a
            // timeout fail the test instead of returning quietly.
            for (int i = 0; i < 200 && !done(); i++) await Task.Delay(50);
            Assert.True(done());
        }

        /// <summary>The number as typed on the login page for a stand-in phone "8210...".</summary>
        static string Typed(string phone) => "0" + phone.Substring(2);

        /// <summary>What LoginViewModel does after a successful online sign-in.</summary>
        static async Task<Session> SignInAsLoginPage(string typed, string password, bool autoLogin)
        {
            // Region "KR" turns the typed national number back into pn; the session is stored
            // under pn together with the plain password, which is what the offline RequestLogin
            // later checks.
            Assert.True(Util.PhoneNumberParse("KR", typed, out var pn));
            var session = await SignIn(pn, password);
            Assert.True(await DbManager.Instance.InsertSession(session.Id, pn, password, session.ApiKey, session.CreateDate, session.Name));
            Settings.Default.PhoneNumber = typed;
            Settings.Default.LogonRegion = "KR";
            Settings.Default.IsSaveId = true;
            Settings.Default.IsAutoLogin = autoLogin;
            Settings.Default.SessionKey = session.ApiKey;
            // With autoLogin false only SessionKey is kept: id and name become empty and the
            // create time DateTime.MinValue, so only an auto-login setup leaves enough to rebuild
            // a Session.
            Settings.Default.SessionId = autoLogin ? session.Id : string.Empty;
            Settings.Default.SessionName = autoLogin ? session.Name : string.Empty;
            Settings.Default.SessionCreateTime = autoLogin ? session.CreateDate : DateTime.MinValue;
            return session;
        }

        [Fact]
        public async Task Sign_in_online_stores_the_session_that_a_later_offline_sign_in_restores()
        {
            var (phone, password, _) = await SignedInStaff("Han");
            // Typed turns a number such as 821012345678 into 01012345678, the form the login page
            // takes with region KR.
            var session = await SignInAsLoginPage(Typed(phone), password, false);

            // Offline, LoginViewModel parses the typed number the same way and checks the local store.
            NetworkStatusManager.Instance.IsOnline = false;
            Assert.True(Util.PhoneNumberParse("KR", Typed(phone), out var pn));
            // The wrong password is tried first, so the check proves the stored password is
            // compared, not just that a session exists for pn.
            Assert.False(await DbManager.Instance.RequestLogin(pn, "wrong"));
            Assert.True(await DbManager.Instance.RequestLogin(pn, password));
            var restored = await DbManager.Instance.GetSession(pn);
            Assert.Equal(session.Id, restored.Id);
            Assert.Equal("Han", restored.Name);

            // Back online, the restored key is still the server's.
            Init();
            // The session comes from the local store only; an OK reply shows the stored ApiKey is
            // still accepted by the server.
            Sm.Session = restored;
            Assert.Equal(HttpStatusCode.OK, (await Sm.RequestSession()).StatusCode);
        }

        [Fact]
        public async Task Auto_login_rebuilds_the_saved_session_after_a_restart_and_the_server_accepts_it()
        {
            var (phone, password, _) = await SignedInStaff("Cho");
            var session = await SignInAsLoginPage(Typed(phone), password, true);
            try
            {
                // App.OnExit saves the settings to the local database, OnStartup reads them back.
                Assert.True(await DbManager.Instance.UpSertSettings(Settings.Default));
                // These are cleared in memory before GetSettings so that the IsAutoLogin assert
                // can only pass if the values came back from the database.
                Settings.Default.IsAutoLogin = false;
                Settings.Default.SessionKey = Settings.Default.SessionId = Settings.Default.SessionName = "";
                Assert.True(await DbManager.Instance.GetSettings(Settings.Default));
                Assert.True(Settings.Default.IsAutoLogin);

                // MainViewModel's auto-login, on a fresh client.
                Init();
                // The Session is built from the settings fields alone, as after a restart.
                Sm.Session = new Session
                {
                    ApiKey = Settings.Default.SessionKey,
                    Id = Settings.Default.SessionId,
                    Name = Settings.Default.SessionName,
                    CreateDate = Settings.Default.SessionCreateTime,
                };
                var reply = await Sm.RequestSession();
                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                // The reply body is parsed separately, so the server's own session id is compared
                // with the one from the first sign-in.
                Assert.Equal(session.Id, ServerManager.JsonDeserialize<Session>(reply.Content).Id);
                Assert.Equal("Cho", Sm.Session.Name);
            }
            finally
            {
                // Auto-login is turned off and saved again so the database copy does not keep it
                // on for later tests.
                Settings.Default.IsAutoLogin = false;
                await DbManager.Instance.UpSertSettings(Settings.Default);
            }
        }

        [Fact]
        public async Task Log_out_ends_the_key_and_clears_the_saved_session_keeping_the_number_only_with_save_id()
        {
            // ClearCredential is private and static, so it is invoked by reflection with a null
            // target and no arguments.
            var clear = typeof(GlobalAccountViewModel).GetMethod("ClearCredential", BindingFlags.NonPublic | BindingFlags.Static);
            var (phone, password, _) = await SignedInStaff();
            await SignInAsLoginPage(Typed(phone), password, true);

            // GlobalAccountViewModel.LogOutCommand after its confirm popup.
            Assert.True((await Sm.RequestLogOut()).IsSuccessful);
            clear.Invoke(null, null);
            Assert.False(Settings.Default.IsAutoLogin);
            Assert.Equal("", Settings.Default.SessionKey);
            Assert.Equal("", Settings.Default.SessionId);
            // IsSaveId was set true by SignInAsLoginPage, so the typed number survives the first
            // clear; once it is false the second clear empties it too.
            Assert.Equal(Typed(phone), Settings.Default.PhoneNumber);

            Settings.Default.IsSaveId = false;
            clear.Invoke(null, null);
            Assert.Equal("", Settings.Default.PhoneNumber);
        }

        [Fact]
        public async Task After_sign_up_the_login_form_is_prefilled_from_the_verified_number_and_signs_in()
        {
            var (phone, password, _) = await SignedInStaff("Yoon");
            // PhoneCertifyControl hands the create-account dialog (token, phone); LoginViewModel
            // then fills its form from the dialog's number.
            var vm = Vm<CreateAccountViewModel>();
            // The command takes a (token, phone) tuple, the pair PhoneCertifyControl hands over.
            vm.VerifyCompltedCommand.Execute(Tuple.Create("token", phone));
            var (country, typed, _) = Util.GetPhoneNumber(vm.PhoneNumber);
            Assert.Equal("KR", country._code);
            // GetPhoneNumber gives the national part without the leading 0 that Typed adds, e.g.
            // 821012345678 gives 1012345678.
            Assert.Equal(phone.Substring(2), typed);
            Assert.True(Util.PhoneNumberParse(country._code, typed, out var pn));
            Assert.Equal("Yoon", (await SignIn(pn, password)).Name);
        }

        [Theory]
        [InlineData("en-US", "en")]
        [InlineData("ko-KR", "ko")]
        public void The_terms_dialog_opens_the_embedded_documents_of_the_language_and_agrees_only_with_both_boxes(string language, string suffix)
        {
            var saved = Settings.Default.Language;
            Settings.Default.Language = language;
            try
            {
                // The terms dialog's view model is built directly rather than taken from the
                // container, so it starts with no box checked.
                var vm = new AgreeViewModel();
                // Parameter "1" opens the terms document and "2" the privacy document; both are
                // opened so ViewAll can become true.
                foreach (var (param, doc) in new[] { ("1", "Terms"), ("2", "Privacy") })
                {
                    vm.AgreeOpenCommand.Execute(param);
                    Assert.True(vm.IsOpen);
                    // AgreeText holds a manifest resource name built from the document and the
                    // language suffix, e.g. ko-KR gives Oval_Terms_ko.rtf.
                    Assert.Equal($"SydeLix.MultiFamily.Resources.Oval_{doc}_{suffix}.rtf", vm.AgreeText);
                    // A wrong resource name gives a null stream, so the StreamReader throws and
                    // the test fails.
                    using (var rtf = typeof(AgreeViewModel).Assembly.GetManifestResourceStream(vm.AgreeText))
                        Assert.StartsWith(@"{\rtf", new StreamReader(rtf).ReadToEnd());
                }
                Assert.True(vm.ViewAll);

                // One box alone: Commit leaves DialogResult null and the agree button disabled.
                vm.IsChecked1 = true;
                vm.CommitCommand.Execute(null);
                Assert.Null(vm.DialogResult);
                Assert.False(vm.IsEnabledAgree);

                // AllCheckCommand checks the second box as well, and only then does Commit set
                // DialogResult to true.
                vm.AllCheckCommand.Execute(null);
                Assert.True(vm.IsChecked2 && vm.AllChecked);
                vm.CommitCommand.Execute(null);
                Assert.True(vm.DialogResult);
            }
            finally
            {
                Settings.Default.Language = saved;
            }
        }

        [Fact]
        public async Task Password_change_checks_the_current_password_against_the_local_sign_in()
        {
            var (phone, password, _) = await SignedInStaff();
            await SignInAsLoginPage(Typed(phone), password, false);
            var vm = Vm<GlobalAccountViewModel>();
            vm.InitData();

            // A wrong current password must stop the change at the local check, setting IsEmptyPwd
            // and the mismatch text.
            vm.Pass = "wrong";
            vm.NewPass = vm.PassComfirm = "pw-2";
            vm.ChangePwdCommand.Execute(null);
            await Until(() => vm.IsEmptyPwd);
            Assert.Equal(Resources.MismatchPasswordMessage, vm.ErrorPassText);

            // The right password passes the local check; the new one is then checked.
            vm.Pass = password;
            // The new password (pw-2) and its confirmation (pw-3) now differ, so the check after
            // the current password fails on the confirmation.
            vm.PassComfirm = "pw-3";
            vm.ChangePwdCommand.Execute(null);
            await Until(() => vm.IsErrorPassVerify);
            // IsEmptyPwd staying false shows the current password passed the local check this
            // time.
            Assert.False(vm.IsEmptyPwd);
            Assert.Equal(Resources.MismatchPasswordMessage, vm.ErrorComfirmPassText);
            // The local sign-in still accepts the old password, because the change stopped at the
            // mismatch.
            Assert.True(await DbManager.Instance.RequestLogin(Util.GetLogonPhoneNumber(), password));
        }

        [Fact]
        public void Choosing_Korean_is_saved_and_after_the_restart_the_resources_are_Korean()
        {
            var saved = Settings.Default.Language;
            var ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Settings.Default.Language = "en-US";
                var vm = Vm<GlobalSettingViewModel>();
                vm.InitData();
                Assert.Equal("en", vm.SelectedLang.Name);

                // ApplyLangCommand, before its restart popup.
                LanguageManager.Instance.SetCurrenLanguageCode(vm.Languages.Single(l => l.Name == "ko"));

                // On restart App reads the saved setting into the UI culture.
                var language = new Settings().Language;
                // A new Settings instance reads the persisted values rather than Default's
                // in-memory ones, so ko-KR here shows that SetCurrenLanguageCode saved the choice.
                Assert.Equal("ko-KR", language);
                // The generated Resources class looks its strings up by the current UI culture, so
                // setting it here acts as the restart would.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
                Assert.Equal("이용약관", Resources.Terms1);
                Assert.Equal("ko", LanguageManager.Instance.GetCurrentLanguageCode());

                // Every text of the English resources has its Korean one.
                var english = Resources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)
                    .Cast<DictionaryEntry>().Where(e => e.Value is string).Select(e => (string)e.Key);
                // tryParents is false, so a key missing from the Korean set gives null instead of
                // falling back to the English text; only string entries of the invariant set are
                // checked.
                var korean = Resources.ResourceManager.GetResourceSet(new CultureInfo("ko-KR"), true, false);
                Assert.Empty(english.Where(name => korean.GetString(name) == null));

                // Unknown or unsupported settings fall back to English.
                Settings.Default.Language = "fr-FR";
                // fr-FR is a valid culture with no supported language here; the next value is not
                // a culture at all, and both must give English.
                Assert.Equal("en", LanguageManager.Instance.GetCurrentLanguageModel().Name);
                Settings.Default.Language = "not a culture";
                Assert.Equal("en", LanguageManager.Instance.GetCurrentLanguageCode());
            }
            finally
            {
                // The language is saved again after being restored, because SetCurrenLanguageCode
                // persisted ko-KR.
                Thread.CurrentThread.CurrentUICulture = ui;
                Settings.Default.Language = saved;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void Staging_switch_points_a_new_client_at_the_staging_address_and_off_at_BaseURL()
        {
            // _restClient is private, so the field is read by reflection; Address gives the
            // BaseUrl of whatever client Sm holds at the moment of the call.
            var client = typeof(ServerManager).GetField("_restClient", BindingFlags.NonPublic | BindingFlags.Instance);
            string Address() => ((RestSharp.RestClient)client.GetValue(Sm)).Options.BaseUrl.ToString();
            try
            {
                // LoginViewModel.ApplyStaging: the setting, then a new instance.
                Settings.Default.IsStaging = true;
                // DeleteInstance follows each change of IsStaging, and the test expects the
                // address read afterwards to follow that setting.
                ServerManager.DeleteInstance();
                Assert.Equal("https://staging.api.hospitality.example/v2/", Address());

                Settings.Default.IsStaging = false;
                ServerManager.DeleteInstance();
                Assert.Equal(Server.BaseUrl, Address());
            }
            finally
            {
                // Staging is turned off and Init runs again so that later tests do not begin with
                // the staging client.
                Settings.Default.IsStaging = false;
                Init();
            }
        }

        [Fact]
        public void Local_server_listens_on_the_saved_port_in_server_mode_and_connects_to_the_saved_ip_otherwise()
        {
            var (ip, port, mode) = (Settings.Default.Ip, Settings.Default.Port, Settings.Default.ServerMode);
            try
            {
                // What ApplySystemCommand saves, then MainViewModel's Start after the restart.
                var serverPort = FreePort();
                Settings.Default.ServerMode = true;
                Settings.Default.Port = serverPort.ToString();
                // In server mode Start listens on the saved port; a TCP connect to the loopback
                // succeeding proves that.
                LocalServerManager.Instance.Start();
                Assert.True(LocalServerManager.Status.Running);
                using (var c = new TcpClient()) c.Connect(IPAddress.Loopback, serverPort);
                var vm = Vm<GlobalSettingViewModel>();
                vm.InitData();
                // In server mode the settings page shows the machine's own local IP.
                Assert.Equal(LocalServerManager.Instance._LocalIp, vm.Ip);
                LocalServerManager.Instance.Stop();
                // Once stopped, nothing listens on the port, so the connect is refused with
                // SocketException.
                Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, serverPort));

                // Port 0 lets the system pick a free port; this listener plays the remote server
                // that client mode connects to.
                var pms = new TcpListener(IPAddress.Loopback, 0);
                pms.Start();
                Settings.Default.ServerMode = false;
                Settings.Default.Ip = "127.0.0.1";
                Settings.Default.Port = ((IPEndPoint)pms.LocalEndpoint).Port.ToString();
                LocalServerManager.Instance.Start();
                // Client mode must connect to the saved address and port; Wait returns false if no
                // connection is accepted within five seconds.
                Assert.True(pms.AcceptSocketAsync().Wait(5000));
                pms.Stop();
                vm.ServerMode = false;
                vm.ApplyServerMode.Execute(null);
                Assert.Equal("127.0.0.1", vm.Ip);
            }
            finally
            {
                // Stop runs here too, so a failed assert cannot leave the local server listening
                // for later tests.
                LocalServerManager.Instance.Stop();
                (Settings.Default.Ip, Settings.Default.Port, Settings.Default.ServerMode) = (ip, port, mode);
            }
        }

        [Fact]
        public void The_options_are_saved_by_their_apply_commands()
        {
            var s = Settings.Default;
            var before = (s.TimeSetting, s.OraclePms, s.Kiosk, s.SelectCommonDoors, s.OverwritePreviousBooking);
            try
            {
                var vm = Vm<GlobalSettingViewModel>();
                vm.InitData();
                // Each option is flipped from its current value so the check works whatever the
                // starting settings are.
                vm.TimeSetting = !s.TimeSetting;
                vm.OraclePms = !s.OraclePms;
                vm.Kiosk = !s.Kiosk;
                vm.SelectCommonDoors = !s.SelectCommonDoors;
                vm.OverwritePreviousBooking = !s.OverwritePreviousBooking;
                vm.ApplyTimeSetting.Execute(null);
                vm.ApplyOraclePms.Execute(null);
                vm.ApplyKiosk.Execute(null);
                vm.ApplyCommonDoorsSetting.Execute(null);
                vm.ApplyOverwritePreviousBooking.Execute(null);

                // A fresh Settings instance reads only what was persisted, so the assert passes
                // only if each apply command saved its value.
                var reread = new Settings();
                Assert.Equal((!before.TimeSetting, !before.OraclePms, !before.Kiosk, !before.SelectCommonDoors, !before.OverwritePreviousBooking),
                    (reread.TimeSetting, reread.OraclePms, reread.Kiosk, reread.SelectCommonDoors, reread.OverwritePreviousBooking));
            }
            finally
            {
                (s.TimeSetting, s.OraclePms, s.Kiosk, s.SelectCommonDoors, s.OverwritePreviousBooking) = before;
                // The original values are written back and saved, since the apply commands
                // persisted the flipped ones.
                s.Save();
            }
        }

        [Fact]
        public async Task Log_upload_sends_each_file_of_the_log_folder_to_the_storage_service()
        {
            // A fresh folder under the temp path keeps earlier runs' objects out of the
            // comparison.
            var folder = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N"));
            var storage = new StorageServer.Server(folder);
            var port = FreePort();
            storage.Start($"http://127.0.0.1:{port}/");
            // With EmulatorDetection.EmulatorOrProduction, the Google storage client goes to the
            // host in STORAGE_EMULATOR_HOST when it is set, here the in-process server.
            Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", $"http://127.0.0.1:{port}");
            try
            {
                // A log entry is written before the log folder's files are listed.
                L.Info(L.T.APP, "log upload test");
                // LogUploadCommand sets IsBusy first (MainViewModel.IsLoading names Application,
                // which Mono lacks), so its calls are made here as it makes them, with its key and bucket.
                var vm = Vm<GlobalSettingViewModel>();
                // The key and bucket are private fields of the view model, read by reflection so
                // the upload uses exactly the values the command would.
                string Field(string name) => (string)typeof(GlobalSettingViewModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
                var client = await new StorageClientBuilder { JsonCredentials = Field("sKey"), EmulatorDetection = EmulatorDetection.EmulatorOrProduction }.BuildAsync();
                var logs = Directory.GetFiles(L.LogFolder);
                // FileShare.ReadWrite lets the file open while another handle still has it open
                // for writing.
                foreach (var path in logs)
                    using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        await client.UploadObjectAsync(Field("sBucket"), $"_Log/{Global.AppType}/{Environment.MachineName}/{Path.GetFileName(path)}", "text/plain", file);

                // Server stores each object under folder/bucket/name, and the slashes of the
                // object name become subfolders, so the expected folder spells out the bucket and
                // the _Log path.
                var stored = Path.Combine(folder, "app-updates.example", "_Log", Global.AppType.ToString(), Environment.MachineName);
                string Stored(string path) => Path.Combine(stored, Path.GetFileName(path));
                foreach (var log in logs)
                    using (var file = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var copy = new MemoryStream())
                    {
                        file.CopyTo(copy);
                        // Each log is read again the same way and compared byte for byte with what
                        // the server wrote.
                        Assert.Equal(copy.ToArray(), File.ReadAllBytes(Stored(log)));
                    }
            }
            finally
            {
                // The environment variable is cleared so later storage clients in the process do
                // not go to the stopped server.
                Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", null);
                storage.Stop();
            }
        }
    }
}
