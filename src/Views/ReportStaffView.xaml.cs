using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// ReportStaffView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class ReportStaffView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no code-behind logic for this report.
        /// </summary>
        public ReportStaffView()
        {
            InitializeComponent();
        }
    }
}
