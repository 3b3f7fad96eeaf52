/*
 * Builds the mobile report view from its XAML markup, with no handlers or state declared here.
 */
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// ReportMobileView.xaml 的交互逻辑
    /// </summary>
    public partial class ReportMobileView : UserControl
    {
        public ReportMobileView()
        {
            InitializeComponent();
        }
    }
}
