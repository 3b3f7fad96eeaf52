using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// EditCommonDoorDialogView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EditCommonDoorDialogView : UserControl
    {
        public EditCommonDoorDialogView()
        {
            InitializeComponent();
        }
    }
}
