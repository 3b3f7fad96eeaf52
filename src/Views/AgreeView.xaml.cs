using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// AgreeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AgreeView : UserControl
    {
        public AgreeView()
        {
            InitializeComponent();
        }
    }
}
