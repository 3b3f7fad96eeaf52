using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// EditPropertyView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class EditPropertyView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; property editing has no code-behind logic here.
        /// </summary>
        public EditPropertyView()
        {
            InitializeComponent();
        }
    }
}
