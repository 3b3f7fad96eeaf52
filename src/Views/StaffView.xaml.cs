using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// StaffView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class StaffView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; staff editing has no code-behind logic here.
        /// </summary>
        public StaffView()
        {
            InitializeComponent();
        }
    }
}
