/*
 * Pairs each of three list boxes with a select-all checkbox. A selection change sets the checkbox
 * to match, and a checkbox click selects or clears the whole list. Click is used rather than
 * Checked, so setting IsChecked in code does not trigger a reselect and the two sides cannot loop.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
	public partial class StaffCardView : UserControl
	{
		public StaffCardView()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
		/// The checkbox is checked exactly when every item is selected. An empty list counts as all
		/// selected (0 == 0).
		/// </summary>
		private void Listbox_CommonDoor_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var box = sender as ListBox;
			if (box.Items.Count == box.SelectedItems.Count)
				chk_commondoor.IsChecked = true;
			else 
				chk_commondoor.IsChecked = false;
		}
		
		/// <summary>
		/// Same rule as above, for the common-door card list.
		/// </summary>
		private void Listbox_CommonDoor_card_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var box = sender as ListBox;
			if (box.Items.Count == box.SelectedItems.Count)
				chk_commondoor_card.IsChecked = true;
			else 
				chk_commondoor_card.IsChecked = false;
		}
		
		/// <summary>
		/// Same rule again, for the room list named listbox.
		/// </summary>
		private void Listbox_Rooms_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var box = sender as ListBox;
			if (box.Items.Count == box.SelectedItems.Count)
				chk_rooms.IsChecked = true;
			else 
				chk_rooms.IsChecked = false;
		}
		
		private void Chk_rooms_Click(object sender, RoutedEventArgs e)
		{
			var box = sender as CheckBox;
			if (box != null) {
				// An indeterminate (null) state clears the selection, just like unchecked.
				if (box.IsChecked != null && box.IsChecked.Value) {
					listbox.SelectAll();
				} else {
					listbox.UnselectAll();
				}
			}
		}
		
		private void Chk_commondoor_Click(object sender, RoutedEventArgs e)
		{
			var box = sender as CheckBox;
			if (box != null) {
				if (box.IsChecked != null && box.IsChecked.Value) {
					// Selects or clears every common-door item, and its SelectionChanged handler
					// then re-syncs the checkbox.
					listbox_CommonDoor.SelectAll();
				} else {
					listbox_CommonDoor.UnselectAll();
				}
			}
		}
		
		private void Chk_commondoor_card_Click(object sender, RoutedEventArgs e)
		{
			var box = sender as CheckBox;
			if (box != null) {
				if (box.IsChecked != null && box.IsChecked.Value) {
					// Selects or clears every common-door card item in the same way.
					listbox_CommonDoor_card.SelectAll();
				} else {
					listbox_CommonDoor_card.UnselectAll();
				}
			}
		}
	}
}
