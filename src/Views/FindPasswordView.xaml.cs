/*
 * Code-behind for the password-finding form. It loads the XAML layout, and pressing Return or Tab
 * in the text box moves keyboard focus to pass2.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// FindPasswordView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class FindPasswordView : UserControl
    {
        public FindPasswordView()
        {
            InitializeComponent();
        }

        private void TextBoxEX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any other key passes through untouched, and e.Handled is left false.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                pass2.Focus();
            }
        }
    }
}
