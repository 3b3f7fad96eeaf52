/*
 * Code-behind that only loads the XAML for the building view.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
	public partial class PropertyBuildingView : UserControl
	{
		public PropertyBuildingView()
		{
			this.InitializeComponent();
		}
	}
}
