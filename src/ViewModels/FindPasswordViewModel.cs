/*
 * View model for a two-step password reset. CertifyCommand takes a token and phone number from a
 * Tuple<string, string> and moves to step 2. CommitCommand checks the two password entries, then
 * sends the phone, the new password and the token to the server. On success it shows a completion
 * popup and sends a LOGIN navigation message; a failed result or an exception shows an error popup
 * instead. CertifyCommand must run before CommitCommand, or the phone and token sent are null.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using System;
using System.Text;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class FindPasswordViewModel : BaseViewModel
    {
        #region Property

        private string _phoneNumber;
        private string _token;
        /// <summary>
        /// Stays false until ExecuteCertifyCommand runs; InitData puts it back to false.
        /// </summary>
        private bool _IsStep2 = false;
        private bool _IsErrorPasswordShort;
        private bool _IsErrorPassword;
        private string _Pass;
        private string _Pass2;
        private string _ErrorText;

        public bool IsStep2
        {
            get => _IsStep2;
            set => Set(ref _IsStep2, value);
        }

        public bool IsErrorPasswordShort
        {
            get => _IsErrorPasswordShort;
            set => Set(ref _IsErrorPasswordShort, value);
        }

        public bool IsErrorPassword
        {
            get => _IsErrorPassword;
            set => Set(ref _IsErrorPassword, value);
        }

        public string Pass
        {
            get => _Pass;
            set => Set(ref _Pass, value);
        }

        public string Pass2
        {
            get => _Pass2;
            set => Set(ref _Pass2, value);
        }

        public string ErrorText
        {
            get => _ErrorText;
            set => Set(ref _ErrorText, value);
        }

        #endregion Property

        #region Constructor

        public FindPasswordViewModel()
        {
        }

        /// <summary>
        /// Resets the step, both entries and both error flags; _token and _phoneNumber are not
        /// cleared here but are overwritten by the next certify.
        /// </summary>
        public override void InitData()
        {
            IsStep2 = false;
            Pass = string.Empty;
            Pass2 = string.Empty;
            IsErrorPasswordShort = false;
            IsErrorPassword = false;
        }

        #endregion Constructor

        #region Command
        private RelayCommand _BackCommand;
        public ICommand BackCommand => _BackCommand ??= new RelayCommand(ExecuteBackCommand);
        private void ExecuteBackCommand()
        {
            Messenger.Default.Send(NavigationPageType.LOGIN);
        }

        private ICommand _CertifyCommand;
        public ICommand CertifyCommand => _CertifyCommand ??= new RelayCommand<object>(ExecuteCertifyCommand);
        /// <summary>
        /// The param must be a Tuple&lt;string, string&gt; of token then phone; any other type
        /// makes the as cast yield null, and reading Item1 then throws.
        /// </summary>
        private void ExecuteCertifyCommand(object param)
        {
            IsStep2 = true;
            var args = param as Tuple<string, string>;
            _token = args.Item1;
            _phoneNumber = args.Item2;
        }

        private RelayCommand<object> _CommitCommand;
        public ICommand CommitCommand => _CommitCommand ??= new RelayCommand<object>(Execute_CommitCommand);
        private async void Execute_CommitCommand(object args)
        {
            // Relies on Pass being non-null, as InitData leaves it; a whitespace-only Pass passes
            // this check, but a matching whitespace-only Pass2 is caught by the next one.
            if (Pass.Length <= 0 || IsErrorPasswordShort == true)
            {
                ErrorText = Resources.EmptyPwd;
                IsErrorPassword = true;
                return;
            }

            if (string.IsNullOrWhiteSpace(Pass2))
            {
                ErrorText = Resources.EmptyPwd;
                IsErrorPassword = true;
                return;
            }

            // Case-sensitive ordinal comparison, so "Abc" against "abc" is reported as a mismatch.
            if (Pass.Equals(Pass2) == false)
            {
                ErrorText = Resources.ErrorPassword;
                IsErrorPassword = true;
                return;
            }

            // Cleared only once all three checks pass, so an earlier error flag stays set until
            // the input is valid.
            IsErrorPassword = false;

            try
            {
                IsBusy = true;
                // Pass2 is sent, which equals Pass at this point.
                var _ret = await ServerManager.GetInstance().RequestPasswordRest(_phoneNumber, Pass2, _token);
                // A null result and an unsuccessful result both fall through to the generic error
                // popup.
                if (_ret?.IsSuccessful??false)
                {
                    var _message = new StringBuilder();
                    _message.Append(Resources.CompeletPassword);
                    _message.Append("\r\n");
                    _message.Append(Resources.ExistPassword);
                    PopupManager.Instance.ShowMessage(_message.ToString(), Resources.PasswordComplete);
                    Messenger.Default.Send(NavigationPageType.LOGIN);
                }
                else
                {
                    PopupManager.Instance.ShowError();
                }
            }
            catch (Exception e)
            {
                // The finally block still clears IsBusy after this error path.
                L.Error(L.T.APP, e.Message);
                PopupManager.Instance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }

        }




        #endregion Command
    }
}
