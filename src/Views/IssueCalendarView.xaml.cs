using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// IssueCalendarView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class IssueCalendarView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; the calendar screen has no code-behind logic.
        /// </summary>
        public IssueCalendarView()
        {
            InitializeComponent();
        }
    }
}
