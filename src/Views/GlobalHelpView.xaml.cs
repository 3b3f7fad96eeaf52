using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// Help page: a link to Global.UrlHelp.
    /// </summary>
    public partial class GlobalHelpView : UserControl
    {
        public GlobalHelpView()
        {
            InitializeComponent();
        }
    }
}
