using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// Shows a booking's guests in a dialog; its DataContext is the GuestInfoViewModel.
    /// </summary>
    public partial class GuestInfoView : UserControl
    {
        public GuestInfoView()
        {
            InitializeComponent();
        }
    }
}
