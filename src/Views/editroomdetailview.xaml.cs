using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// EditRoomDetailView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EditRoomDetailView : UserControl
    {
        public EditRoomDetailView()
        {
            InitializeComponent();
        }
    }
}
