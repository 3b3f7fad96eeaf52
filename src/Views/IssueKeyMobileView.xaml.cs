using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// IssueKeyMobileView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IssueKeyMobileView : UserControl
    {
        public IssueKeyMobileView()
        {
            InitializeComponent();
        }
    }
}
