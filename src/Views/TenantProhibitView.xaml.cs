using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// TenantProhibitView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class TenantProhibitView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; this screen has no code-behind logic.
        /// </summary>
        public TenantProhibitView()
        {
            InitializeComponent();
        }
    }
}
