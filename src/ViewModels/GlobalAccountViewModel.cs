/*
 * Handles account settings: changing the display name, password and phone number, logging out, and
 * withdrawing the account. Most commands first check NetworkStatusManager and show a generic error
 * when offline. They then set IsBusy, call ServerManager, report the result through PopupManager
 * and clear IsBusy in finally. Password change, phone change, logout and withdrawal send
 * LoginMessage(false) on success. Logout and withdrawal also call ClearCredential to wipe the
 * stored session settings. The bound error flags and texts are reset at the start of each command,
 * and InitData resets the flags and inputs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using System;
using System.Threading.Tasks;
using SydeLix.MultiFamily.MessengerClass;

namespace SydeLix.MultiFamily.ViewModels
{
    public class GlobalAccountViewModel : BaseViewModel
    {
        /// <summary>
        /// Set when withdrawal fails with detail "401".
        /// </summary>
        private bool _IsErrorSignOutPass = false;
        public bool IsErrorSignOutPass
        {
            get { return _IsErrorSignOutPass; }
            set { this.Set(ref this._IsErrorSignOutPass, value); }
        }
        /// <summary>
        /// Set when withdrawal fails with detail "400".
        /// </summary>
        private bool _IsEmptySignOutPass = false;
        public bool IsEmptySignOutPass
        {
            get { return _IsEmptySignOutPass; }
            set { this.Set(ref this._IsEmptySignOutPass, value); }
        }

        /// <summary>
        /// Set by the password change when the new password is blank.
        /// </summary>
        private bool _IsErrorPass = false;
        public bool IsErrorPass
        {
            get { return _IsErrorPass; }
            set { this.Set(ref this._IsErrorPass, value); }
        }
        /// <summary>
        /// Set when the confirmation is blank or differs from NewPass.
        /// </summary>
        private bool _IsErrorPassVerify = false;
        public bool IsErrorPassVerify
        {
            get { return _IsErrorPassVerify; }
            set { this.Set(ref this._IsErrorPassVerify, value); }
        }
        private bool _IsEmptyNewPwd = false;
        public bool IsEmptyNewPwd
        {
            get { return _IsEmptyNewPwd; }
            set { this.Set(ref this._IsEmptyNewPwd, value); }
        }
        /// <summary>
        /// Password sent with the withdrawal request.
        /// </summary>
        private string _SignOutPass = null;
        public string SignOutPass
        {
            get { return _SignOutPass; }
            set { this.Set(ref this._SignOutPass, value); }
        }
        private bool _IsEmptyName = false;
        public bool IsEmptyName
        {
            get { return _IsEmptyName; }
            set { this.Set(ref _IsEmptyName, value); }
        }
        /// <summary>
        /// Covers both a blank current password and one that fails VerifyPassword; ErrorPassText
        /// tells the two apart.
        /// </summary>
        private bool _IsEmptyPwd = false;
        public bool IsEmptyPwd
        {
            get { return _IsEmptyPwd; }
            set { this.Set(ref _IsEmptyPwd, value); }
        }
        private string _Pass;
        public string Pass
        {
            get { return _Pass; }
            set { this.Set(ref _Pass, value); }
        }
        private string _NewPass;
        public string NewPass
        {
            get { return _NewPass; }
            set { this.Set(ref this._NewPass, value); }
        }
        private string _ErrorPassText;
        public string ErrorPassText
        {
            get { return _ErrorPassText; }
            set { this.Set(ref _ErrorPassText, value); }
        }
        private string _ErrorNewPassText;
        public string ErrorNewPassText
        {
            get { return _ErrorNewPassText; }
            set { this.Set(ref _ErrorNewPassText, value); }
        }
        private string _ErrorComfirmPassText;
        public string ErrorComfirmPassText
        {
            get { return _ErrorComfirmPassText; }
            set { this.Set(ref _ErrorComfirmPassText, value); }
        }
        private string _PassComfirm;
        public string PassComfirm
        {
            get { return _PassComfirm; }
            set { this.Set(ref _PassComfirm, value); }
        }


        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { this.Set(ref _Name, value); }
        }
        /// <summary>
        /// Read from ServerManager on each access rather than stored here.
        /// </summary>
        public Session SessionInfo
        {
            get
            {
                return ServerManager.GetInstance().Session;
            }
        }


        private RelayCommand _NameChangeCommand;
        public RelayCommand NameChangeCommand
        {
            get
            {
                return _NameChangeCommand ?? (_NameChangeCommand = new RelayCommand(
                OnExcute_NameChangeCommand));
            }
        }
        /// <summary>
        /// Offline or blank input returns early; the finally block still clears IsBusy, which is
        /// set before the blank check. On success the local session name is updated and the input
        /// box cleared.
        /// </summary>
        private async void OnExcute_NameChangeCommand()
        {
            try
            {
                if (NetworkStatusManager.Instance.IsOnline == false)
                {
                    PopupManagerInstance.ShowError();
                    return;
                }
                this.IsBusy = true;
                this.IsEmptyName = false;
                if (string.IsNullOrWhiteSpace(this.Name))
                {
                    this.IsEmptyName = true;
                    return;
                }
                bool islast = await ServerManager.GetInstance().RequestChangeAccountInfo(this.Name);
                if (islast)
                {
                    PopupManagerInstance.ShowMessage(Properties.Resources.AccountInfoChangedComplete, Properties.Resources.AccountInfoChangedCompleteTitle,
                        Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    ServerManager.GetInstance().Session.Name = this.Name;
                    this.Name = string.Empty;
                }
                else
                {
                    PopupManagerInstance.ShowError();
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }


        private RelayCommand _ChangePwdCommand;
        public RelayCommand ChangePwdCommand
        {
            get
            {
                return _ChangePwdCommand ?? (_ChangePwdCommand = new RelayCommand(
                OnExcute_ChangePwdCommand));
            }
        }

        /// <summary>
        /// Validation runs before the try block, so its early returns never set IsBusy. The error
        /// flags and texts are cleared first so that only the current attempt's errors show.
        /// </summary>
        private async void OnExcute_ChangePwdCommand()
        {
            this.IsEmptyPwd = false;
            this.IsErrorPassVerify = false;
            this.IsErrorPass = false;

            ErrorPassText = null;
            ErrorNewPassText = null;
            ErrorComfirmPassText = null;
            this.IsEmptyNewPwd = false;

            // Going offline returns before validation, so every error flag stays cleared.
            if (NetworkStatusManager.Instance.IsOnline == false)
            {
                PopupManagerInstance.ShowError();
                return;
            }

            // A blank current password is flagged but validation goes on, so errors for the other
            // fields also appear. A current password that fails the local check returns at once,
            // so the other fields are not checked.
            if (string.IsNullOrWhiteSpace(this.Pass))
            {
                this.IsEmptyPwd = true;
                ErrorPassText = Properties.Resources.EmptyPwd;
            }
            else if (!await VerifyPassword(Pass))
            {
                this.IsEmptyPwd = true;
                this.ErrorPassText = Properties.Resources.MismatchPasswordMessage;
                return;
            }

            if (string.IsNullOrWhiteSpace(this.NewPass))
            {
                this.IsErrorPass = true;
                this.ErrorNewPassText = Properties.Resources.EmptyPwd;
            }
            else
            {
                ErrorNewPassText = Properties.Resources.ErrorPasswordShort;
            }
            // string.Equals is an ordinal, case-sensitive comparison, e.g. "Abc1" and "abc1" give
            // the mismatch message.
            if (string.IsNullOrWhiteSpace(this.PassComfirm))
            {
                this.IsErrorPassVerify = true;
                ErrorComfirmPassText = Properties.Resources.EmptyPwd;
            }
            else if(!string.Equals(NewPass, PassComfirm))
            {
                this.IsErrorPassVerify = true;
                ErrorComfirmPassText = Properties.Resources.MismatchPasswordMessage;
            }


            // The request is sent only when no flag was raised by the checks above.
            if (this.IsErrorPass || this.IsEmptyPwd || this.IsErrorPassVerify || this.IsEmptyNewPwd)
            {
                return;
            }

            try
            {
                this.IsBusy = true;
                bool islast = await ServerManager.GetInstance().RequestChangePassword(this.Pass, this.NewPass);
                if (islast)
                {
                    PopupManagerInstance.ShowMessage(Properties.Resources.AccountInfoChangedComplete, Properties.Resources.AccountInfoChangedCompleteTitle,
                        Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    // After a successful change the login message is sent and all three password
                    // inputs are emptied.
                    this.MessengerInstance.Send(new LoginMessage(false));
                    this.Pass = this.PassComfirm = this.NewPass = string.Empty;
                }
                else
                {
                    PopupManagerInstance.ShowError();
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }


        private RelayCommand _LogOutCommand;
        public RelayCommand LogOutCommand
        {
            get
            {
                return _LogOutCommand ?? (_LogOutCommand = new RelayCommand(
                OnExcute_LogOutCommand));
            }
        }

        /// <summary>
        /// Runs only after the user confirms in the warning popup. Unlike the other commands it
        /// also works offline: the server call is skipped but the login message and the credential
        /// wipe still happen.
        /// </summary>
        private async void OnExcute_LogOutCommand()
        {
            if (PopupManager.Instance.ShowMessage("", Properties.Resources.LogOutMessage, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_OK) != true)
            {
                return;
            }

            try
            {
                IsBusy = true;

                if (NetworkStatusManager.Instance.IsOnline)
                {
                    RestSharp.RestResponse resp = await ServerManager.GetInstance().RequestLogOut();
                    // A null response also counts as a failure, because `!= true` is true for
                    // null. The error is shown but the logout goes on anyway.
                    if (resp?.IsSuccessful != true)
                    {
                        PopupManager.Instance.ShowError();
                    }
                    this.MessengerInstance.Send(new LoginMessage(false));
                }
                else
                {
                    this.MessengerInstance.Send(new LoginMessage(false));
                }

                ClearCredential();
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());

                PopupManagerInstance.ShowError();
            }
            finally
            {
                this.IsBusy = false;
            }
        }


        private RelayCommand<object> _PhoneChangeCommand;
        public RelayCommand<object> PhoneChangeCommand
        {
            get
            {
                return _PhoneChangeCommand ?? (_PhoneChangeCommand = new RelayCommand<object>(
                OnExcute_PhoneChangeCommand));
            }
        }

        private async void OnExcute_PhoneChangeCommand(object param)
        {
            try
            {
                if (NetworkStatusManager.Instance.IsOnline == false)
                {
                    PopupManagerInstance.ShowError();
                    return;
                }

                // param must be a Tuple<string, string>; anything else makes phone null, and
                // reading Item2 throws into the catch block, which logs the exception and shows
                // the error popup.
                Tuple<string, string> phone = param as Tuple<string, string>;

                this.IsBusy = true;
                bool islast =
                    await ServerManager.GetInstance().RequestChangePhoneNumber(phone.Item2, phone.Item1);
                if (islast)
                {
                    PopupManagerInstance.ShowMessage(Properties.Resources.AccountInfoChangedComplete, Properties.Resources.AccountInfoChangedCompleteTitle,
                        Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    this.MessengerInstance.Send(new LoginMessage(false)); // 로그인 화면으로 이동시킴..
                }
                else
                {
                    PopupManagerInstance.ShowError();
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }


        private RelayCommand _WithdrawCommand;
        public RelayCommand WithdrawCommand
        {
            get
            {
                return _WithdrawCommand ?? (_WithdrawCommand = new RelayCommand(
                OnExcute_WithdrawCommand));
            }
        }

        private async void OnExcute_WithdrawCommand()
        {
            try
            {
                IsErrorSignOutPass = false;
                IsEmptySignOutPass = false;
                if (NetworkStatusManager.Instance.IsOnline == false)
                {
                    PopupManagerInstance.ShowError();
                    return;
                }

                this.IsBusy = true;
                (bool success, string detail) signout = await ServerManager.GetInstance().RequestSignOut(SignOutPass);
                // On success the login message is sent before the saved credentials are cleared.
                if (signout.success)
                {
                    this.MessengerInstance.Send(new LoginMessage(false));
                    ClearCredential();
                }
                else
                {
                    // The failure detail picks the feedback: "400" and "401" raise inline flags on
                    // the password field, "422" shows the sign-out service message, and any other
                    // value shows the generic error.
                    if (signout.detail == "400")
                    {
                        this.IsEmptySignOutPass = true;
                    }
                    else if (signout.detail == "401") // 로그인 비밀번호 오류 발생시
                    {
                        this.IsErrorSignOutPass = true;
                    }
                    else if (signout.detail == "422")
                    {
                        PopupManagerInstance.ShowMessage(Properties.Resources.ErrorServiceSignout, Properties.Resources.ErrorServiceSignoutTitle,
                            Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                    else
                    {
                        PopupManagerInstance.ShowError();
                    }
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Checks the password against the local database using the logged-on phone number, not
        /// against the server.
        /// </summary>
        private async Task<bool> VerifyPassword(string pass)
        {
            return await Database.DbManager.Instance.RequestLogin(Util.GetLogonPhoneNumber(), pass);
        }


        private static void ClearCredential()
        {
            // The saved phone number is kept only when IsSaveId is true.
            if (Properties.Settings.Default.IsSaveId == false)
            {
                Properties.Settings.Default.PhoneNumber = string.Empty;
                Properties.Settings.Default.IsSaveId = false;
            }
            // Region, auto-login and every session field are cleared in all cases; Save persists
            // them so the next start does not log in automatically.
            Properties.Settings.Default.LogonRegion = string.Empty;
            Properties.Settings.Default.IsAutoLogin = false;
            Properties.Settings.Default.SessionKey = string.Empty;
            Properties.Settings.Default.SessionId = string.Empty;
            Properties.Settings.Default.SessionName = string.Empty;
            Properties.Settings.Default.SessionCreateTime = default;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Clears the error flags and every text input.
        /// </summary>
        public override void InitData()
        {
            this.IsEmptyName = false;
            this.IsEmptyPwd = false;
            this.IsErrorPass = false;
            this.IsErrorPassVerify = false;
            this.IsErrorSignOutPass = false;
            this.IsEmptySignOutPass = false;
            this.Name = string.Empty;
            this.Pass = string.Empty;
            this.NewPass = string.Empty;
            this.PassComfirm = string.Empty;
            this.SignOutPass = string.Empty;
        }
    }
}
