/*
 * Code-behind that only loads the XAML for the room view.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
	public partial class PropertyRoomView : UserControl
	{
		public PropertyRoomView()
		{
			this.InitializeComponent();
		}
	}
}
