/*
 * Code-behind for the sign-in form, which also refreshes CardModuleManager's instance when
 * constructed. Pressing Return or Tab in the email box either focuses Pwd or runs SignIn's command
 * with Pwd as its parameter. PwdShow mirrors every password change so that a toggle can show the
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// LoginView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
            this.IsVisibleChanged += LoginView_IsVisibleChanged;
            CardModuleManager.RefreshInstance();

        }

        private void LoginView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Email_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // An empty or whitespace-only password only moves focus, so the command runs only
                // once some text has been typed.
                if(string.IsNullOrWhiteSpace(Pwd.Password))
                {
                    Pwd.Focus();

                }else
                {
                    SignIn.Command.Execute(Pwd);
                }
            }
        }

        private void TogglePass_Unchecked(object sender, RoutedEventArgs e)
        {
            // When the toggle is unchecked, the shown text is copied back into the password box.
            Pwd.Password = PwdShow.Text;
        }

        private void TogglePass_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwb = sender as PasswordBox;
            PwdShow.Text = pwb.Password;
        }
    }

}
