/*
 * Turns a ComboBox into a searchable picker. A template text box takes typed text, which filters
 * the items source's default collection view by a case-insensitive substring match. A text block
 * shows the current selection, and a guide block appears when both are empty. Template parts are
 * looked up and their handlers attached on Loaded, so every part field is null until the control
 * has loaded. EditMode switches which of the search box and the selection block is visible: clicks
 * on the selection, guide or toggle enter it, and closing the drop-down leaves it and removes the
 * filter. The isBlockFilterRefrsh flag is raised around programmatic text or drop-down changes so
 * that Search_TextChanged skips the view refresh.
 */
using SydeLix.MultiFamily.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// 検索機能の実装
    /// コンボボックスに検索テキストボックスを表示
    /// </summary>
    /// <see cref="https://stackoverflow.com/questions/3752604/type-ahead-searchable-textbox-with-filtered-listbox"/>
    /// <seealso cref="https://stackoverflow.com/a/7470085"/>
    [TemplatePart(Name = "PartGuid", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_Input", Type = typeof(TextBox))]
    [TemplatePart(Name = "toggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_Selection", Type = typeof(TextBlock))]
    public class ComboBoxEx : ComboBox
    {
        /// <summary>
        /// Registered with no metadata, so its default is null; nothing in this class reads it, and
        /// it is only exposed for binding.
        /// </summary>
        public static readonly DependencyProperty GuidTextProperty = DependencyProperty.Register("GuidText", typeof(string), typeof(ComboBoxEx));
        private TextBlock _guid;
        private TextBox _searchBox;
        private ToggleButton _toggle;
        private TextBlock _selectionBox;
        /// <summary>
        /// The view whose Filter is set to Source_Filter; it is the view the search filters and the
        /// Down key walks.
        /// </summary>
        private ICollectionView _cv;
        /// <summary>
        /// While true, Search_TextChanged still records the text and updates the guide, but it
        /// neither attaches the filter nor refreshes the view.
        /// </summary>
        private bool isBlockFilterRefrsh = false;

        /// <summary>
        /// The latest search box text, read by Source_Filter and reset to null when the items
        /// source changes.
        /// </summary>
        public string SearchText { get; private set; }

        static ComboBoxEx()
        {
            // Makes WPF look up the default style keyed by this type, whose template supplies the
            // named parts.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxEx), new FrameworkPropertyMetadata(typeof(ComboBoxEx)));
        }

        public ComboBoxEx()
        {
            // Template parts are fetched on Loaded, so handlers are attached each time the control
            // enters the tree and detached again on Unloaded.
            this.Loaded += ComboBoxEx_Loaded;
            this.Unloaded += ComboBoxEx_Unloaded;
        }

        public string GuidText
        {
            get { return this.GetValue(GuidTextProperty) as string; }
            set { this.SetValue(GuidTextProperty, value); }
        }

        private void ComboBoxEx_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the search, selection and guide handlers that Loaded attached and takes the
            // filter off the view; a later Loaded looks the parts up again.
            if (_searchBox != null)
            {
                _searchBox.TextChanged -= new TextChangedEventHandler(Search_TextChanged);
                _searchBox.PreviewKeyDown -= new KeyEventHandler(SearchBox_PreviewKeyDown);
                _searchBox.PreviewTextInput -= new TextCompositionEventHandler(SearchBox_TextInput);
                _searchBox.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SearchBox_PreviewMouseLeftButtonDown);
                _searchBox.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(SearchBox_GotKeyboardFocus);

                _searchBox = null;
            }
            if (_selectionBox != null)
            {
                _selectionBox.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(SelectionBox_PreviewMouseLeftButtonUp);
            }
            if (_guid != null)
            {
                _guid.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(Guid_PreviewMouseLeftButtonUp);
            }
            
            if (_cv != null)
            {
                _cv.Filter = null;
                _cv = null;
            }
        }

        private void ComboBoxEx_Loaded(object sender, RoutedEventArgs e)
        {
            _guid = this.GetTemplateChild("PartGuid") as TextBlock;
            _searchBox = this.GetTemplateChild("PART_Input") as TextBox;
            _toggle = this.GetTemplateChild("toggleButton") as ToggleButton;
            _selectionBox = this.GetTemplateChild("PART_Selection") as TextBlock;

            if (_searchBox != null)
            {
                _searchBox.TextChanged += new TextChangedEventHandler(Search_TextChanged);
                _searchBox.PreviewKeyDown += new KeyEventHandler(SearchBox_PreviewKeyDown);
                _searchBox.PreviewTextInput += new TextCompositionEventHandler(SearchBox_TextInput);
                _searchBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SearchBox_PreviewMouseLeftButtonDown);
                _searchBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(SearchBox_GotKeyboardFocus);
            }

            if (_selectionBox != null)
            {
                _selectionBox.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(SelectionBox_PreviewMouseLeftButtonUp);
            }
            if (_guid != null)
            {
                _guid.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Guid_PreviewMouseLeftButtonUp);
            }

            if (_toggle != null)
            {
                _toggle.PreviewMouseLeftButtonUp += this._toggle_MouseLeftButtonUp;
            }

            // Keeps a view already taken in OnItemsSourceChanged; otherwise it takes the default
            // view of the current source without attaching the filter, which Search_TextChanged
            // attaches on the first keystroke.
            if (_cv == null && this.ItemsSource != null)
            {
                _cv = CollectionViewSource.GetDefaultView(this.ItemsSource);
            }

            // Fills the selection block from the current selection before EditMode(false) decides
            // the guide's visibility from that text.
            SelectedTextChange();
            EditMode(false);
        }

        private void _toggle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EditMode(true);
        }

        private void Guid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EditMode(true);
        }

        private void SelectionBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EditMode(true);

            return;
        }

        private void SearchBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click selects the whole search text and is marked handled so the text box's
            // own double-click word selection does not run. Either kind of click opens a closed
            // drop-down with the flag raised, so a text change during opening does not refresh the
            // filter.
            if (e.ClickCount == 2)
            {
                _searchBox.Focus();
                _searchBox.SelectAll();
                e.Handled = true;

                if (this.IsDropDownOpen == false)
                {
                    isBlockFilterRefrsh = true;
                    this.IsDropDownOpen = true;
                    isBlockFilterRefrsh = false;
                    return;
                }
            }
            else
            {
                if (this.IsDropDownOpen == false)
                {
                    isBlockFilterRefrsh = true;
                    this.IsDropDownOpen = true;
                    isBlockFilterRefrsh = false;
                }
            }
        }

        private void SearchBox_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed character opens the list, so filter results are visible as they change.
            this.IsDropDownOpen = true;
        }

        private void SearchBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.IsDropDownOpen = true;
        }

        private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // another PreviewKeyDown handler that checks
            // which key is pressed and sets the focus accordingly
            if (e.Key == Key.Down)
            {
                // With nothing selected, Down selects the first item of the view, which is the
                // first match while the filter is active. It then moves focus from the search box
                // to the combo box so the arrow keys move through the list, and Handled keeps the
                // text box from acting on the key.
                if (this.SelectedItem == null && _cv != null)
                {
                    foreach (var item in _cv)
                    {
                        this.SelectedItem = item;
                        break;
                    }
                }
                this.Focus();
                e.Handled = true;
            }
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchText = _searchBox.Text;
            // An empty search also clears the selection, so deleting all the text deselects the
            // item.
            if (_searchBox.Text.Length == 0)
            {
                _guid.Visibility = Visibility.Visible;
                this.SelectedItem = null;
            }
            else
            {
                _guid.Visibility = Visibility.Hidden;
            }

            if (isBlockFilterRefrsh == false)
            {
                if (_cv != null)
                {
                    // The filter is attached here when absent because OnDropDownClosed removes it;
                    // Refresh then re-runs Source_Filter over every item with the new text.
                    if (_cv.Filter == null)
                    {
                        L.Info(L.T.APP, "Source_Filter Search_TextChanged");
                        _cv.Filter += Source_Filter;
                    }
                    _cv.Refresh();
                }
            }
        }

        /// <summary>
        /// Filter predicate: null items are hidden, a blank search shows everything, items that
        /// aren't IComboFilterItem always pass, and the rest pass when FilterText contains the
        /// search text ignoring case. For example, a search of "ab" against FilterText "CAB"
        /// compares "cab" with "ab" and passes.
        /// </summary>
        bool Source_Filter(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                return true;
            }
            var comboItem = value as IComboFilterItem;
            if (comboItem == null)
            {
                return true;
            }
            return comboItem.FilterText.ToLower().Contains(this.SearchText.ToLower());
        }

        /// <summary>
        /// Moves the filter from the old view to the default view of the new source after clearing
        /// the search text, so the new items start unfiltered; a null source leaves no view.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            this.SearchText = null;
            if (newValue != null)
            {
                if (_cv != null)
                {
                    _cv.Filter = null;
                }
                // GetDefaultView returns the same view to every caller for this collection, so the
                // filter set here also applies wherever that default view is used.
                _cv = CollectionViewSource.GetDefaultView(newValue);
                _cv.Filter += Source_Filter;
            }
            else
            {
                if (_cv != null)
                {
                    _cv.Filter = null;
                }
                _cv = null;
                this.SearchText = null;
            }
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Up and Down open the drop-down and Escape closes it; the key then goes on to the
            // base ComboBox handling.
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                IsDropDownOpen = true;
                if (IsDropDownOpen == false)
                {
                    this.IsDropDownOpen = true;
                    if (_searchBox != null)
                    {
                        _searchBox.Focus();
                        _searchBox.SelectAll();
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                this.IsDropDownOpen = false;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Clears the refresh block at the start of each key so that typing leads to filter
            // refreshes. Tab and Return close the list, and only Up and Down are passed to the
            // base preview handler.
            this.isBlockFilterRefrsh = false;
            switch (e.Key)
            {
                case Key.Tab:
                case Key.Return:
                    IsDropDownOpen = false;
                    break;
                case Key.Escape:
                    this.IsDropDownOpen = false;
                    break;
                case Key.Down:
                case Key.Up:
                    this.IsDropDownOpen = true;
                    base.OnPreviewKeyDown(e);
                    break;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Updates the selection block before base raises SelectionChanged, so handlers see the
            // new text.
            SelectedTextChange();
            base.OnSelectionChanged(e);
        }


        protected override void OnDropDownClosed(EventArgs e)
        {
            // Returns to display mode, then clears the filter with the block flag raised. Setting
            // Filter to null refreshes the view so all items show on the next open, and any
            // exception from that step is ignored.
            base.OnDropDownClosed(e);
            EditMode(false);
            if (_cv != null)
            {
                isBlockFilterRefrsh = true;
                if (_cv.Filter != null)
                {
                    try
                    {
                        _cv.Filter = null;
                    }
                    catch (Exception)
                    {
                    }
                }
                isBlockFilterRefrsh = false;
            }
        }

        #region Private Method

        /// <summary>
        /// The selection block takes FilterText for an IComboFilterItem, the Content of a
        /// ComboBoxItem, and otherwise ToString(). With no selection, the guide shows only if the
        /// search box is absent or blank.
        /// </summary>
        void SelectedTextChange()
        {
            if (_selectionBox != null)
            {
                if (this.SelectedItem != null)
                {
                    var item = this.SelectedItem as IComboFilterItem;
                    if (item != null)
                    {
                        _selectionBox.Text = item.FilterText;
                    }
                    else
                    {
                        var cb = this.SelectedItem as ComboBoxItem;
                        if (cb != null)
                        {
                            _selectionBox.Text = cb.Content.ToString();
                        }
                        else
                        {
                            _selectionBox.Text = this.SelectedItem.ToString();
                        }
                    }
                    _guid.Visibility = Visibility.Hidden;
                }
                else
                {
                    _selectionBox.Text = string.Empty;
                    if (_searchBox == null || string.IsNullOrWhiteSpace(_searchBox.Text))
                    {
                        _guid.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// 編集モード変更
        /// value trueは編集モード
        /// </summary>
        /// <param name="value"></param>
        void EditMode(bool value)
        {
            // Does nothing before Loaded has found the search box.
            if (_searchBox == null)
            {
                return;
            }
            if (value == true)
            {
                // Entering edit mode copies the shown selection into the search box under the
                // block flag, so SearchText takes that text without a view refresh.
                this.isBlockFilterRefrsh = true;
                _searchBox.Text = _selectionBox.Text;
                _searchBox.Visibility = Visibility.Visible;
                _selectionBox.Visibility = Visibility.Hidden;
                if (string.IsNullOrWhiteSpace(_searchBox.Text))
                {
                    _guid.Visibility = Visibility.Visible;
                }
                else
                {
                    _guid.Visibility = Visibility.Hidden;
                }

                // Focus and SelectAll let the first keystroke replace the copied text; focusing
                // also opens the drop-down through SearchBox_GotKeyboardFocus.
                _searchBox.Focus();
                _searchBox.SelectAll();
                this.isBlockFilterRefrsh = false;
            }
            else
            {
                // In display mode the selection block replaces the search box, and the guide shows
                // only when there is no selection text.
                _searchBox.Visibility = Visibility.Hidden;
                _selectionBox.Visibility = Visibility.Visible;
                if (string.IsNullOrWhiteSpace(_selectionBox.Text))
                {
                    _guid.Visibility = Visibility.Visible;
                }
                else
                {
                    _guid.Visibility = Visibility.Hidden;
                }
            }
        }

        #endregion
    }
}
