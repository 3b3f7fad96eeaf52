using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// IssueKeyCardView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IssueKeyCardView : UserControl
    {
        public IssueKeyCardView()
        {
            InitializeComponent();
        }
    }
}
