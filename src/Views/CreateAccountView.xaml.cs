using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// Sign-up dialog: phone verification, then name and password.
    /// </summary>
    public partial class CreateAccountView : UserControl
    {
        public CreateAccountView()
        {
            InitializeComponent();
        }
    }
}
