/*
 * Creates the property report view from its XAML definition and adds no other code-behind
 * behavior.
 */
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// ReportPropertyView.xaml 的交互逻辑
    /// </summary>
    public partial class ReportPropertyView : UserControl
    {
        public ReportPropertyView()
        {
            InitializeComponent();
        }
    }
}
