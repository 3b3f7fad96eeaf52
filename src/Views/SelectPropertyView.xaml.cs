/*
 * Loads the property selection view's XAML layout when constructed, and the class declares no
 * further members.
 */
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// SelectPropertyView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectPropertyView : UserControl
    {
        public SelectPropertyView()
        {
            InitializeComponent();
        }
    }
}
