/*
 * Collects a name and a password typed twice to register a staff account, after a verification
 * step has supplied a token and phone number. VerifyCompltedCommand stores that token and phone
 * number, and CommitCommand then checks the fields in order before sending them through
 * ServerManager. A successful response closes the dialog with true; a failed or null response, a
 * thrown exception, or a missing token shows the error popup. An UpdateVMMessage sent under the
 * CREATE_ACCOUNT token clears the entered text and every flag so the dialog can be shown again,
 * which means verification has to run before commit.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Service;
using System;
using System.Windows.Input;
using static Enums;

namespace SydeLix.MultiFamily.ViewModels
{
    public class CreateAccountViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Token from verification; commit refuses to send while it is null or blank.
        /// </summary>
        private string _token;

        public string PhoneNumber { get; private set; }

        /// <summary>
        /// Validation flags bound for display; commit clears all four, then raises at most one of
        /// them.
        /// </summary>
        private bool _IsErrorPasswordShort, _IsErrorPassword, _IsEmptyPass2;

        public bool IsErrorPasswordShort
        {
            get { return _IsErrorPasswordShort; }
            set { Set(ref _IsErrorPasswordShort, value); }
        }

        public bool IsErrorPassword
        {
            get { return _IsErrorPassword; }
            set { Set(ref _IsErrorPassword, value); }
        }


        public bool IsEmptyPass2
        {
            get { return _IsEmptyPass2; }
            set { Set(ref _IsEmptyPass2, value); }
        }

        private bool _IsErrorEmptyName;
        public bool IsErrorEmptyName
        {
            get { return _IsErrorEmptyName; }
            set { Set(ref _IsErrorEmptyName, value); }
        }

        private bool _IsCompltedVerify;
        /// <summary>
        /// Set true when verification finishes and set back to false by the update message.
        /// </summary>
        public bool IsCompltedVerify
        {
            get { return _IsCompltedVerify; }
            set { Set(ref _IsCompltedVerify, value); }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        private string _Pass;
        public string Pass
        {
            get { return _Pass; }
            set { Set(ref _Pass, value); }
        }

        private string _Pass2;
        public string Pass2
        {
            get { return _Pass2; }
            set { Set(ref _Pass2, value); }
        }

        private BindingDataService _BindingSvc;
        public BindingDataService BindingSvc
        {
            get { return _BindingSvc; }
            set { Set(ref _BindingSvc, value); }
        }

        [PreferredConstructor]
        public CreateAccountViewModel(BindingDataService b)
        {
            BindingSvc = b;

            // Registering under the CREATE_ACCOUNT token means messages sent for other pages never
            // reset this dialog.
            Messenger.Default.Register<UpdateVMMessage>(this, NavigationPageType.CREATE_ACCOUNT, msg => OnReceiveUpdateVMMessage(msg));
        }

        private RelayCommand<object> _VerifyCompltedCommand;

        public ICommand VerifyCompltedCommand =>
                    _VerifyCompltedCommand
                        ?? (_VerifyCompltedCommand = new RelayCommand<object>(Execute_VerifyCompltedCommand));

        private RelayCommand<object> _CommitCommand;
        public ICommand CommitCommand => _CommitCommand ?? (_CommitCommand = new RelayCommand<object>(Execute_CommitCommand));
        /// <summary>
        /// A command handler has to be async void here, so the catch below keeps any exception from
        /// escaping to the caller.
        /// </summary>
        private async void Execute_CommitCommand(object args)
        {
            try
            {
                IsErrorEmptyName = false;
                IsErrorPassword = false;
                IsErrorPasswordShort = false;
                IsEmptyPass2 = false;

                // Checks stop at the first failure: for example, an empty name together with
                // mismatched passwords shows only the empty-name flag.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    IsErrorEmptyName = true;
                    return;
                }

                // A missing token or phone number means verification never ran, so it is logged
                // and shown as a general error instead of a field flag.
                if (string.IsNullOrWhiteSpace(_token) || string.IsNullOrWhiteSpace(PhoneNumber))
                {
                    L.Debug(L.T.APP, $"token or phoneNumber is null", "Execute_CommitCommand", @"C:\ws\gh\application\doorlock-multifamily-igrms\Windows\SydeLixMultiFamily\SydeLixMultiFamily\ViewModels\CreateAccountViewModel.cs", 134);
                    PopupManager.Instance.ShowError();
                    return;
                }

                // Only a null or empty Pass is rejected here; unlike Name, whitespace-only text
                // passes.
                if (Pass == null || Pass.Length <= 0 || IsErrorPasswordShort)
                {
                    IsErrorPasswordShort = true;
                    return;
                }

                if (string.IsNullOrWhiteSpace(Pass2))
                {
                    IsEmptyPass2 = true;
                    return;
                }

                // String.Equals is ordinal and case-sensitive, so "abc" against "ABC" raises
                // IsErrorPassword.
                if (!Pass.Equals(Pass2))
                {
                    IsErrorPassword = true;
                    return;
                }


                IsErrorPassword = false;


                // Pass2 is sent, and it equals Pass once the check above has passed.
                var obj = await ServerManager.GetInstance().RequestRegistStaff(_token, Name, PhoneNumber, Pass2);

                // Only an explicit IsSuccessful of true closes with true; a null response falls
                // through to the error popup.
                if (obj?.IsSuccessful == true)
                {
                    Close(true);
                    return;
                }

                PopupManager.Instance.ShowError();
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString(), "Execute_CommitCommand", @"C:\ws\gh\application\doorlock-multifamily-igrms\Windows\SydeLixMultiFamily\SydeLixMultiFamily\ViewModels\CreateAccountViewModel.cs", 175);

                PopupManager.Instance.ShowError();
            }
        }

        /// <summary>
        /// Expects a Tuple&lt;string, string&gt; holding the token first and the phone number
        /// second.
        /// </summary>
        private void Execute_VerifyCompltedCommand(object param)
        {
            IsCompltedVerify = true;
            var model = param as Tuple<string, string>;
            _token = model.Item1;
            PhoneNumber = model.Item2;
        }


        /// <summary>
        /// Returns the dialog to its blank state; the stored token and phone number are kept until
        /// the next verification replaces them.
        /// </summary>
        private void OnReceiveUpdateVMMessage(UpdateVMMessage mgs)
        {
            IsErrorPasswordShort = false;
            IsErrorPassword = false;
            IsErrorEmptyName = false;
            IsEmptyPass2 = false;
            IsErrorEmptyName = false;

            Name = string.Empty;
            Pass = string.Empty;
            Pass2 = string.Empty;

            IsCompltedVerify = false;
        }
    }
}
