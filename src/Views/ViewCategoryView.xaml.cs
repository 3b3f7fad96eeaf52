/*
 * Builds the category view from its XAML and defines nothing else.
 */
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    public partial class ViewCategoryView : UserControl
    {
        public ViewCategoryView()
        {
            InitializeComponent();
        }
    }
}
