/*
 * Loads the key report view's XAML layout when constructed and defines nothing else.
 */
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// ReportKeyView.xaml 的交互逻辑
    /// </summary>
    public partial class ReportKeyView : UserControl
    {
        public ReportKeyView()
        {
            InitializeComponent();
        }
    }
}
