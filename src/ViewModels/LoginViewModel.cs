/*
 * Validates a phone number and password, then signs the user in against the server, or against the
 * local database when the network is offline; on success it saves login preferences and broadcasts
 * a LoginMessage. Validation runs first and stops before any request is made. A successful online
 * sign-in puts the returned Session on the shared ServerManager instance and also writes it
 * through DbManager.Instance, the same object the offline branch signs in against. Failures map
 * server error codes onto the two field error flags and messages. InitData restores the saved
 * number, region and checkbox states from Settings.Default.
 */
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using static Enums;
using SydeLix.MultiFamily.Helper;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region ### Member Variable ###

        /// <summary>
        /// Resource texts are read once when the view model is created. The error texts replace the
        /// empty-field texts when a value is present but rejected.
        /// </summary>
        private readonly string _errorMessagePhoneNumber = Resources.ErrorPhoneNumber;
        private readonly string _errorMessagePwd = Resources.ErrorPwd;

        private readonly string _emptyMessagePhoneNumber = Resources.EmptyPhone;
        private readonly string _emptyMessagePwd = Resources.EmptyPwd;

        #endregion

        #region ### Properties ###

        /// <summary>
        /// Both values are captured from Global at creation and cannot change afterwards, because
        /// the setters are private.
        /// </summary>
        public string Version { get; private set; } = Global.Version;
        public bool IsDebug { get; private set; } = Global.IsDebug;

        private string _phoneNumber = string.Empty;

        #endregion

        #region ### Bind ###
        public LoginViewModel()
        {
            L.Debug(L.T.LS, "LoginViewModel");

        }

        #region login
        private RelayCommand _loginCommand;

        /// <summary>
        /// The command is created lazily on first read and then cached, so every binding gets the
        /// same command instance.
        /// </summary>
        public RelayCommand LoginCommand => _loginCommand ?? (_loginCommand = new RelayCommand(OnExcuteLogin));

        /// <summary>
        /// This is an async void command handler that no caller awaits. Every outcome is reported
        /// through the bound error properties, a popup or the LoginMessage.
        /// </summary>
        private async void OnExcuteLogin()
        {
            // Both flags are cleared first because the checks below only ever set them to true.
            // Without this, a highlight from an earlier attempt would survive.
            IsErrorPwd = IsErrorName = false;

            if (string.IsNullOrWhiteSpace(PhoneNumber))
            {
                PhoneNumberErrorMessage = _emptyMessagePhoneNumber;
                IsErrorName = true;
            }
            var pn = string.Empty;
            // This check is skipped when the field was already empty, which also keeps Trim from
            // running on a null PhoneNumber. On success, pn holds the number parsed for the
            // selected country code, and pn, not the raw text, is sent to the server or the
            // database.
            if (!IsErrorName && !Util.PhoneNumberParse(Country._code, PhoneNumber.Trim(), out pn))
            {
                PhoneNumberErrorMessage = _errorMessagePhoneNumber;
                IsErrorName = true;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                PwdErrorMessage = _emptyMessagePwd;
                IsErrorPwd = true;
            }

            // Both fields are checked before returning, so an empty number and an empty password
            // are reported together.
            if (IsErrorName || IsErrorPwd)
            {
                return;
            }

            var signResult = false;
            var serverManager = ServerManager.GetInstance();
            ResponseMessage responseError = null;

            if (!NetworkStatusManager.Instance.IsOnline)
            {
                try
                {
                    // When offline, the credentials are checked only through DbManager.Instance,
                    // and the session comes from there too.
                    signResult = await DbManager.Instance.RequestLogin(pn, Password);
                    if (signResult)
                    {
                        serverManager.Session = await DbManager.Instance.GetSession(pn);
                    }
                    else
                    {
                        // A local mismatch flags only the password field and returns at once,
                        // skipping the shared failure handling at the end.
                        PwdErrorMessage = _errorMessagePwd;
                        IsErrorName = false;
                        IsErrorPwd = true;
                        return;
                    }
                }
                catch (Exception e)
                {
                    // An exception here leaves signResult false and responseError null. The
                    // failure path below therefore shows the generic error popup.
                    signResult = false;
                    L.Error(L.T.APP, e.Message);
                }
            }
            else
            {
                try
                {
                    // IsBusy stays true for the whole request. The finally block resets it on
                    // every exit, including the early return from the catch.
                    IsBusy = true;

                    var response = await serverManager.RequestSignIn(pn, Password);

                    // A null response and an unsuccessful one both go to the else branch, where
                    // the body is read as a ResponseMessage for its Code.
                    if (response?.IsSuccessful == true)
                    {
                        signResult = true;
                        serverManager.Session = ServerManager.JsonDeserialize<Session>(response.Content);
                    }
                    else
                    {
                        responseError = ServerManager.JsonDeserialize<ResponseMessage>(response?.Content);
                    }

                    if (serverManager.Session != null)
                    {
                        try
                        {
                            // The id, parsed number, password, API key, creation date and name are
                            // written locally. A failure in this write is swallowed, so it cannot
                            // turn a successful sign-in into an error.
                            await DbManager.Instance.InsertSession(serverManager.Session.Id, pn
                                , Password, serverManager.Session.ApiKey
                                , serverManager.Session.CreateDate, serverManager.Session.Name);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
                catch (Exception e)
                {
                    // A request or parsing exception logs the full exception text, shows the
                    // generic error popup and returns without changing the field error flags.
                    L.Error(L.T.APP, e.ToString());
                    PopupManagerInstance.ShowError();

                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            }

            if (signResult)
            {
                // These values feed InitData on the next visit. The raw PhoneNumber text and the
                // region code are stored, not the parsed pn.
                Settings.Default.PhoneNumber = PhoneNumber;
                Settings.Default.LogonRegion = Country._code;
                Settings.Default.IsSaveId = IsSaveId;
                Settings.Default.IsAutoLogin = IsAutoLogin;
                // The API key is stored regardless of IsAutoLogin. The other session fields are
                // kept only for auto-login; otherwise they are reset to empty strings and
                // DateTime.MinValue.
                Settings.Default.SessionKey = serverManager.Session.ApiKey;
                if (IsAutoLogin)
                {
                    Settings.Default.SessionId = serverManager.Session.Id;
                    Settings.Default.SessionName = serverManager.Session.Name;
                    Settings.Default.SessionCreateTime = serverManager.Session.CreateDate;
                }
                else
                {
                    Settings.Default.SessionId = string.Empty;
                    Settings.Default.SessionName = string.Empty;
                    Settings.Default.SessionCreateTime = DateTime.MinValue;
                }

                Settings.Default.Save();

                // The message is queued on the application dispatcher, so subscribers receive it
                // on the UI thread.
                await Application.Current.Dispatcher.BeginInvoke((Action)(() => Messenger.Default.Send(new LoginMessage(true))));
            }
            else
            {
                if (responseError != null)
                {
                    // Code "401" marks the password as wrong and also samples Caps Lock. Code
                    // "404" marks the phone number. Both cases return before the generic handling
                    // below.
                    if (responseError.Code.Equals("401"))
                    {
                        PwdErrorMessage = _errorMessagePwd;
                        IsErrorName = false;
                        IsErrorPwd = true;
                        // The Toggled bit of Key.Capital is set while Caps Lock is on. For
                        // example, with Caps Lock active the masked value equals KeyStates.Toggled
                        // and the flag becomes true.
                        IsCapsLockOn = (Keyboard.GetKeyStates(Key.Capital) & KeyStates.Toggled) == KeyStates.Toggled;
                        // Set raises a notification only when the value changes, so this explicit
                        // raise notifies the view even when the flag already held the same value.
                        this.RaisePropertyChanged(nameof(IsCapsLockOn));
                        return;
                    }
                    else if (responseError.Code.Equals("404"))
                    {
                        PhoneNumberErrorMessage = _errorMessagePhoneNumber;
                        IsErrorName = true;
                        IsErrorPwd = false;
                        return;
                    }
                }

                // Any other failure fills both messages but highlights only the password field. A
                // parsed server error shows its phone-number text in a message popup; a failure
                // with no parsed response shows the generic error.
                PhoneNumberErrorMessage = _errorMessagePhoneNumber;
                PwdErrorMessage = _errorMessagePwd;
                IsErrorName = false;
                IsErrorPwd = true;
                IsCapsLockOn = (Keyboard.GetKeyStates(Key.Capital) & KeyStates.Toggled) == KeyStates.Toggled;
                if (responseError != null)
                {
                    PopupManager.Instance.ShowMessage(PhoneNumberErrorMessage);
                }
                else
                {
                    PopupManager.Instance.ShowError();
                }
            }
        }

        #endregion

        #region Find Password

        private RelayCommand _findPasswordCommand;

        public RelayCommand FindPasswordCommand => _findPasswordCommand ?? (_findPasswordCommand = new RelayCommand(OnFindPasswordCommand));

        private void OnFindPasswordCommand()
        {
            Messenger.Default.Send(NavigationPageType.FIND_PASSWORD);
        }

        #endregion

        private RelayCommand _registAccountCommand;

        public RelayCommand RegistAccountCommand => _registAccountCommand ?? (_registAccountCommand = new RelayCommand(OnRegistAccountCommand));

        private void OnRegistAccountCommand()
        {
            // Registration continues only when the agreement dialog returns true.
            var isAgree = PopupManager.Instance.ShowDialog(new AgreeViewModel());
            if (isAgree.Value)
            {
                var viewModel = ServiceLocator.Current.GetInstance<CreateAccountViewModel>();

                // A null UpdateVMMessage with the CREATE_ACCOUNT token is sent synchronously, so
                // any recipient registered for that token runs before the dialog appears.
                Messenger.Default.Send<UpdateVMMessage>(null, NavigationPageType.CREATE_ACCOUNT);

                var isResult = PopupManager.Instance.ShowDialog(viewModel, Resources.CreateAccount);
                if (isResult.Value)
                {
                    PopupManager.Instance.ShowMessage(Properties.Resources.SuccessRegist, Resources.Welcome);

                    // After a successful registration, the registered number is split back into
                    // country and local number to prefill the login form. The password is then
                    // cleared and both error flags are reset.
                    var (country, phoneNumber, _) = Util.GetPhoneNumber(viewModel.PhoneNumber);

                    Country = country;
                    PhoneNumber = phoneNumber;
                    Password = null;

                    IsErrorName = false;
                    IsErrorPwd = false;
                }
            }
        }

        private RelayCommand _ApplyStaging;
        public RelayCommand ApplyStaging => _ApplyStaging ?? (_ApplyStaging = new RelayCommand(OnExcute_ApplyStaging));

        /// <summary>
        /// This acts only when the checkbox differs from the saved flag. The ServerManager instance
        /// is deleted before the new flag is saved.
        /// </summary>
        private void OnExcute_ApplyStaging()
        {
            if (Settings.Default.IsStaging != IsStaging)
            {
                ServerManager.DeleteInstance();
                Settings.Default.IsStaging = IsStaging;
                Settings.Default.Save();
            }
        }

        #endregion

        #region ### bindProperties ###
        /// <summary>
        /// Each bound property goes through Set, which raises PropertyChanged only when the stored
        /// value actually changes.
        /// </summary>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set => Set(ref _phoneNumber, value);
        }

        public bool IsErrorName
        {
            get => _IsErrorName;
            set => Set(ref _IsErrorName, value);
        }
        private bool _IsErrorName;

        public bool IsErrorPwd
        {
            get => _IsErrorPwd;
            set => Set(ref _IsErrorPwd, value);
        }

        private bool _IsErrorPwd;

        public bool IsCapsLockOn
        {
            get => _IsCapsLockOn;
            set => Set(ref _IsCapsLockOn, value);
        }

        private bool _IsCapsLockOn;

        public string PhoneNumberErrorMessage
        {
            get => _phoneNumberErrorMessage;
            set => Set(ref _phoneNumberErrorMessage, value);
        }

        private string _phoneNumberErrorMessage;

        public string PwdErrorMessage
        {
            get => _PwdErrorMessage;
            set => Set(ref _PwdErrorMessage, value);
        }

        private string _PwdErrorMessage;

        public Country Country
        {
            get => _Country;
            set => Set(ref _Country, value);
        }

        private Country _Country;

        public string Password
        {
            get => _Password;
            set => Set(ref _Password, value);
        }

        private string _Password;

        public Visibility Visible
        {
            get => _Visible;
            set => Set(ref _Visible, value);
        }

        private Visibility _Visible;



        public bool IsStaging
        {
            get => _IsStaging;
            set => Set(ref _IsStaging, value);
        }

        private bool _IsStaging;

        public bool IsSaveId
        {
            get => _IsSaveId;
            set => Set(ref _IsSaveId, value);
        }

        private bool _IsSaveId;

        public bool IsAutoLogin
        {
            get => _IsAutoLogin;
            set => Set(ref _IsAutoLogin, value);
        }

        private bool _IsAutoLogin;

        #endregion

        /// <summary>
        /// The password is always cleared here, while the checkboxes and the phone number come from
        /// Settings.Default.
        /// </summary>
        public override void InitData()
        {
            Password = string.Empty;
            IsStaging = Settings.Default.IsStaging;
            IsSaveId = Settings.Default.IsSaveId;
            IsAutoLogin = Settings.Default.IsAutoLogin;

            if (IsSaveId)
            {
                PhoneNumber = Settings.Default.PhoneNumber;
            }
            else
            {
                PhoneNumber = string.Empty;
            }

            // The region falls through three sources: the saved LogonRegion when IDs are saved,
            // then the machine location, then the current culture's region. For example, culture
            // "en-US" gives TwoLetterISORegionName "US". First throws InvalidOperationException if
            // no country in BindingSvc.Countries has that code.
            if (IsSaveId && !string.IsNullOrWhiteSpace(Settings.Default.LogonRegion))
            {
                Country = BindingSvc.Countries.First(it => it._code.Equals(Settings.Default.LogonRegion));
            }
            else
            {
                var regionCode = LocaliztionHelper.GetMachineCurrentLocation();
                var curRegion = BindingSvc.Countries.FirstOrDefault(c => c._code.Equals(regionCode));
                if (curRegion != null)
                {
                    Country = curRegion;
                }
                else
                {
                    Country = BindingSvc.Countries.First(it => it._code.Equals(new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName));
                }
            }
        }
    }
}
