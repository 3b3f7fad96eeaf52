/*
 * Code-behind that only loads the XAML for the room editing dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
	public partial class EditRoomDialogView : UserControl
	{
		public EditRoomDialogView()
		{
			this.InitializeComponent();
		}
	}
}
