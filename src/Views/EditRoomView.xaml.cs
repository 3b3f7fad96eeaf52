using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// EditRoomView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class EditRoomView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; room editing has no code-behind logic.
        /// </summary>
        public EditRoomView()
        {
            InitializeComponent();
        }
    }
}
