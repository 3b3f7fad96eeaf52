using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// IssueKeyView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class IssueKeyView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; key issuing has no code-behind logic here.
        /// </summary>
        public IssueKeyView()
        {
            InitializeComponent();
        }
    }
}
