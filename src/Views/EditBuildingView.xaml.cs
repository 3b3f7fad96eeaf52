using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// EditBuildingView.xaml 의 상호 작용 논리
    /// </summary>
    public partial class EditBuildingView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; building editing has no code-behind logic here.
        /// </summary>
        public EditBuildingView()
        {
            InitializeComponent();
        }
    }
}
