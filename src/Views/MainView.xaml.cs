/*
 * Code-behind that loads the main layout and resizes its left panel as a toggle button changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
	public partial class MainView : UserControl
	{
		public MainView()
		{
			this.InitializeComponent();
		}
		
		private void ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			// Checked collapses the left panel to 90 units wide.
			left_grid.Width = 90;
		}
		
		private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			// Unchecked restores the panel to 268 units wide.
			left_grid.Width = 268;
		}
	}
}
