using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// Terms of service page: a link to Global.UrlService.
    /// </summary>
    public partial class GlobalServiceView : UserControl
    {
        public GlobalServiceView()
        {
            InitializeComponent();
        }
    }
}
