/*
 * Keeps a password box and a plain-text box holding the same password, so a toggle can switch
 * between hidden and visible entry.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// KioskModeDialogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class KioskModeDialogView : UserControl
    {
        public KioskModeDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the toggle is unchecked, text typed in the visible box is copied back into the
        /// password box.
        /// </summary>
        void TogglePass_Unchecked(object sender, RoutedEventArgs e)
        {
            Pwd.Password = PwdShow.Text;
        }

        void TogglePass_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Every password edit is mirrored into the visible text box.
        /// </summary>
        void Pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = sender as PasswordBox;
            PwdShow.Text = pb.Password;
        }
    }
}
