/*
 * Shows the app's modal message and dialog windows and a modeless loading window through one
 * lazily created shared instance. IsShowPopup and IsLoading are observable, so views can bind to
 * them. The manager keeps a reference to the current message window and dialog, and opening a new
 * popup of either kind closes the tracked one first. ShowMessage and ShowError close the loading
 * window before they show anything.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using SydeLix.MultiFamily.ViewModels;
using SydeLix.MultiFamily.Windows;
using System;
using System.Windows;

namespace SydeLix.MultiFamily.Commons
{
    public class PopupManager : ObservableObject
    {
        /// <summary>
        /// Lazy creates the instance once, on first access, and its default mode makes that
        /// creation thread-safe.
        /// </summary>
        private static readonly Lazy<PopupManager> lazy = new Lazy<PopupManager>(
                         () => new PopupManager()
        );

        public static PopupManager Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private bool _IsShowPopup;

        public bool IsShowPopup
        {
            get
            {
                return _IsShowPopup;
            }
            set
            {
                // MvvmLight's Set assigns the field and raises PropertyChanged only when the value
                // differs.
                Set(nameof(IsShowPopup), ref _IsShowPopup, value);
            }
        }

        private bool _IsLoading;

        public bool IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                Set(nameof(IsLoading), ref _IsLoading, value);
            }
        }

        /// <summary>
        /// These references to the currently open windows let the next popup close them; each is
        /// null when nothing of that kind is open.
        /// </summary>
        private MessageWindow _messageWin;

        private DialogWindow _lastdialog;

        /// <summary>
        /// ShowDialog blocks until the user closes the window, and its DialogResult is returned.
        /// The callback runs after closing, and its bool result is ignored.
        /// </summary>
        public bool? ShowMessage(String message, String title = null, Enums.PopupType popupType = Enums.PopupType.INFO, Enums.PopupBoxButton boxButton = Enums.PopupBoxButton.CLOSE, Func<bool> callback = null)
        {
            CloseLoading();
            if (this.IsShowPopup && _messageWin != null)
            {
                _messageWin.Close();
                _messageWin = null;
            }

            this.IsShowPopup = true;


            _messageWin = new MessageWindow(title, message, popupType, boxButton);
            // Null while no Application exists yet (the second instance's message in App's static
            // constructor).
            _messageWin.Owner = Application.Current?.MainWindow;
            var result = _messageWin.ShowDialog();

            // While a dialog is still open beneath the message, the flag stays true, so a message
            // shown over a dialog does not clear it.
            if (_lastdialog == null) this.IsShowPopup = false;
            if (callback != null) callback();
            return result;
        }

        /// <summary>
        /// The title is put on the view model before the window is built from it. After the window
        /// closes, both the flag and the tracked dialog are cleared, which in turn lets a later
        /// ShowMessage clear the flag.
        /// </summary>
        public bool? ShowDialog(BaseDialogViewModel vm, String title = null)
        {
            if (IsShowPopup && _lastdialog != null)
            {
                _lastdialog.Close();
            }

            if (this.IsShowPopup && _messageWin != null)
            {
                _messageWin.Close();
                _messageWin = null;
            }

            this.IsShowPopup = true;
            vm.DialogTitle = title;
            _lastdialog = new DialogWindow(vm);
            var result = _lastdialog.ShowDialog();
            this.IsShowPopup = false;
            _lastdialog = null;

            return result;
        }

        /// <summary>
        /// Opens a modeless window that is not tracked and does not touch IsShowPopup, so later
        /// popups will not close it.
        /// </summary>
        public void Show(string title, BaseDialogViewModel vm)
        {
            DialogWindow win = new DialogWindow(vm);
            win.Show();
        }

        internal void ShowError()
        {
            // A call from a worker thread is handed to the application's dispatcher, where the
            // window is created and shown.
            var dispatcher = Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(ShowError);
                return;
            }

            // Any loading window is closed first, and the message is the service-error text and
            // the retry text on two lines. The window is not stored in _messageWin, so other
            // popups cannot close it.
            CloseLoading();
            var strbuilder = new System.Text.StringBuilder();
            strbuilder.Append(Properties.Resources.ErrorService);
            strbuilder.AppendLine();
            strbuilder.Append(Properties.Resources.Retry);
            IsShowPopup = true;

            var win = new MessageWindow(Properties.Resources.Sorry, strbuilder.ToString(), Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            win.ShowDialog();
            IsShowPopup = false;
        }

        /// <summary>
        /// An existing loading window is reused. Its owner is reset to the main window on each
        /// call, and Show returns at once.
        /// </summary>
        internal void ShowLoading()
        {
            IsLoading = true;
            if (_loadingWin == null)
            {
                _loadingWin = new LoadingWindow();
            }
            _loadingWin.Owner = System.Windows.Application.Current.MainWindow;
            _loadingWin.Show();
        }

        private LoadingWindow _loadingWin;

        /// <summary>
        /// IsLoading is cleared only when a loading window existed; otherwise the flag is left as
        /// it was.
        /// </summary>
        internal void CloseLoading()
        {
            if (_loadingWin != null)
            {
                _loadingWin.Close();
                _loadingWin = null;
                IsLoading = false;
            }
        }

        /// <summary>
        /// In kiosk mode this asks for a password in a dialog centered on the screen. The view
        /// model comes from the container, so its error flag is reset before reuse. Closing the
        /// dialog without a result returns false, and outside kiosk mode the method returns true.
        /// </summary>
        internal static bool ShowKioskMode()
        {
            if (SydeLix.MultiFamily.Properties.Settings.Default.Kiosk == true)
            {
                KioskModeDialogViewModel vm = SimpleIoc.Default.GetInstance<KioskModeDialogViewModel>();
                vm.IsErrorPwd = false;
                var win = new DialogWindow(vm, vCenter: false)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                win.ShowDialog();
                return win.DialogResult.GetValueOrDefault();
            }
            return true;
        }
    }
}
