/*
 * Builds the floor view from its XAML layout and adds no other code-behind logic.
 */
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// PropertyFloorView.xaml 的交互逻辑
    /// </summary>
    public partial class PropertyFloorView : UserControl
    {
        public PropertyFloorView()
        {
            InitializeComponent();
        }
    }
}
