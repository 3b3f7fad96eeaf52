using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// ReportView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class ReportView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; the report screen has no code-behind logic.
        /// </summary>
        public ReportView()
        {
            InitializeComponent();
        }
    }
}
