/*
 * Backs a password prompt. The check command rejects a blank entry without contacting the
 * database. Otherwise it asks the database manager to verify the password against the session key
 * stored in application settings, and closes the dialog with true on success. A failed check keeps
 * the dialog open and sets ErrorMessage and IsErrorPwd for the view. Cancelling, or any exception
 * during the check, closes the dialog with false.
 */
namespace SydeLix.MultiFamily.ViewModels
{
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Command;
    using SydeLix.MultiFamily.Database;
    using SydeLix.MultiFamily.Properties;

    public class KioskModeDialogViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Both messages are read from resources once, when the view model is created.
        /// </summary>
        private readonly string _errorMessagePwd = Resources.ErrorPwd;
        private readonly string _emptyMessagePwd = Resources.EmptyPwd;
        private string _Password;
        public string Password
        {
            get => this._Password;
            set => this.Set(ref this._Password, value);
        }

        private bool _IsErrorPwd;

        public bool IsErrorPwd
        {
            get => this._IsErrorPwd;
            set => this.Set(ref this._IsErrorPwd, value);
        }

        private string _ErrorMessage;
        public string ErrorMessage
        {
            get => this._ErrorMessage;
            set => this.Set(ref this._ErrorMessage, value);
        }

        public KioskModeDialogViewModel()
        {
        }

        #region COMMAND: CancelCommand
        private ICommand _cancel;
        public ICommand CancelCommand => this._cancel ?? (this._cancel = new RelayCommand<object>(this.ButtonCancel));
        private void ButtonCancel(object args)
        {
            // Closing with false gives the caller the same outcome as an unsuccessful check that
            // ended in an exception.
            this.Close(false);
        }
        #endregion

        #region COMMAND: CheckCommand
        private ICommand _check;

        public ICommand CheckCommand => this._check ?? (this._check = new RelayCommand(this.OnExcuteCheck));

        private async void OnExcuteCheck()
        {
            try
            {
                // Whitespace-only input counts as empty and never reaches the database.
                if (string.IsNullOrWhiteSpace(this.Password))
                {
                    this.ErrorMessage = this._emptyMessagePwd;
                    this.IsErrorPwd = true;
                    return;
                }

                var sessionkey = Properties.Settings.Default.SessionKey;
                var result = await DbManager.Instance.RequestLoginEx(sessionkey, this.Password);
                if (result == true)
                {
                    this.Close(result);
                }
                else
                {
                    // The dialog stays open here, so the user can retype and run the check again.
                    this.ErrorMessage = this._errorMessagePwd;
                    this.IsErrorPwd = true;
                }
            }
            catch (System.Exception ex)
            {
                // Errors during the check are logged and end the dialog as not confirmed.
                L.Error(L.T.APP, ex.ToString());
                this.Close(false);
            }
        }
        #endregion
    }
}
