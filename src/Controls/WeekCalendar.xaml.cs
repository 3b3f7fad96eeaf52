/*
 * Displays a list of rows under seven day headers and turns user gestures into calls on bound
 * ICommand properties. Setting ItemsSource wraps the collection in its default collection view and
 * sorts it by each item's Name property, using a shared comparer whose direction the sort header
 * toggles. SelectDateTime fills the seven headers, starting at that date and highlighting today,
 * and OnApplyTemplate repeats this so the initial value also shows. Left-clicking a row records
 * its item and opens the row's context menu. Each menu handler then resolves the row item and
 * passes it to the matching command, and does nothing when no command is bound.
 */
using SydeLix.MultiFamily.Commons;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SydeLix.MultiFamily.Controls
{
    public partial class WeekCalendar : UserControl
    {
        /// <summary>
        /// Holds the item of the last row left-clicked; the menu handlers use it only when the
        /// menu has no placement target to read the row item from.
        /// </summary>
        private object _contextData = null;
        /// <summary>
        /// Default view of the current ItemsSource. It stays null until a non-null ItemsSource is
        /// set, and the sort header does nothing while it is null.
        /// </summary>
        private ICollectionView Cvs;
        /// <summary>
        /// CreateItems and the sort toggle share this one comparer instance, so its Reverse flag
        /// carries the current direction into every new view.
        /// </summary>
        private Comparator _Comparer = new Comparator();

        /// <summary>
        /// None of the command properties has a default value, so each stays null until bound and
        /// its handler then skips the call.
        /// </summary>
        public static DependencyProperty DragSelectionCommandProperty = DependencyProperty.Register("DragSelectionCommand", typeof(ICommand), typeof(WeekCalendar));
        public static DependencyProperty BookingDeleteCommandProperty = DependencyProperty.Register("BookingDeleteCommand", typeof(ICommand), typeof(WeekCalendar));
        public static DependencyProperty BookingEditCommandProperty = DependencyProperty.Register("BookingEditCommand", typeof(ICommand), typeof(WeekCalendar));
        public static DependencyProperty IssueKeyCommandProperty = DependencyProperty.Register("IssueKeyCommand", typeof(ICommand), typeof(WeekCalendar));
        public static DependencyProperty IssueKeyHistoryCommandProperty = DependencyProperty.Register("IssueKeyHistoryCommand", typeof(ICommand), typeof(WeekCalendar));
        public static DependencyProperty IssueKeyDeleteCommandProperty = DependencyProperty.Register("IssueKeyDeleteCommand", typeof(ICommand), typeof(WeekCalendar));


        /// <summary>
        /// Every change calls CreateItems, including a change to null, which clears the list box.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(WeekCalendar),
            new PropertyMetadata(OnChangedItemssoure));
        public static DependencyProperty RowHeaderWidthProperty = DependencyProperty.Register("RowHeaderWidth", typeof(double), typeof(WeekCalendar),
            new PropertyMetadata(158.0));
        /// <summary>
        /// The default is evaluated once, when the type is initialised. A default never raises the
        /// change callback, so OnApplyTemplate fills the headers for it.
        /// </summary>
        public static DependencyProperty SelectDateTimeProperty = DependencyProperty.Register("SelectDateTime", typeof(DateTime), typeof(WeekCalendar),
            new PropertyMetadata(DateTime.Today, OnChangedDateTime));
        public static DependencyProperty ClickUserInfoCommandProperty =
            DependencyProperty.Register("ClickUserInfoCommand", typeof(ICommand), typeof(WeekCalendar));

        public static DependencyProperty ExcelCommandProperty =
            DependencyProperty.Register("ExcelCommand", typeof(ICommand), typeof(WeekCalendar));
                public WeekCalendar()
        {
            InitializeComponent();
        }

        private static void OnChangedItemssoure(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WeekCalendar).CreateItems(e.NewValue as IEnumerable);
        }

        private static void OnChangedDateTime(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WeekCalendar).UpdateDate((DateTime)e.NewValue);
        }

        public ICommand ExcelCommand
        {
            get
            {
                return (ICommand)this.GetValue(ExcelCommandProperty);
            }
            set
            {
                this.SetValue(ExcelCommandProperty, value);
            }
        }

        public ICommand ClickUserInfoCommand
        {
            get
            {
                return (ICommand)this.GetValue(ClickUserInfoCommandProperty);
            }
            set
            {
                this.SetValue(ClickUserInfoCommandProperty, value);
            }
        }

        public ICommand DragSelectionCommand
        {
            get
            {
                return (ICommand)this.GetValue(DragSelectionCommandProperty);
            }
            set
            {
                this.SetValue(DragSelectionCommandProperty, value);
            }
        }

        public DateTime SelectDateTime
        {
            get
            {
                return (DateTime)this.GetValue(SelectDateTimeProperty);
            }
            set
            {
                this.SetValue(SelectDateTimeProperty, value);
            }
        }

        public double RowHeaderWidth
        {
            get
            {
                return (double)this.GetValue(RowHeaderWidthProperty);
            }
            set
            {
                this.SetValue(RowHeaderWidthProperty, value);
            }
        }

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(ItemsSourceProperty);
            }
            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// OnChangedDateTime only runs when the value changes, so without this call the headers
        /// would stay empty while SelectDateTime keeps its default.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.UpdateDate(this.SelectDateTime);
        }

        /// <summary>
        /// Orders rows by reading each item's public Name property through reflection and handing
        /// the two values to AlphanumComparator. Reverse swaps the arguments, which flips the order
        /// without needing a second comparer.
        /// </summary>
        class Comparator : IComparer
        {
            internal bool Reverse = false;

            AlphanumComparator _Comparer = new AlphanumComparator();

            public int Compare(object x, object y)
            {
                // Items must expose a public property named Name. If they don't, GetProperty
                // returns null and the GetValue call throws.
                var v1 = x.GetType().GetProperty("Name").GetValue(x, null);
                var v2 = y.GetType().GetProperty("Name").GetValue(y, null);
                if (Reverse)
                {
                    return _Comparer.Compare(v2, v1);
                }
                else
                {
                    return _Comparer.Compare(v1, v2);
                }
                
            }
        }


        public ICommand BookingDeleteCommand
        {
            get { return (ICommand)GetValue(BookingDeleteCommandProperty); }
            set { SetValue(BookingDeleteCommandProperty, value); }
        }

        public ICommand BookingEditCommand
        {
            get { return (ICommand)GetValue(BookingEditCommandProperty); }
            set { SetValue(BookingEditCommandProperty, value); }
        }

        public ICommand IssueKeyCommand
        {
            get { return (ICommand)GetValue(IssueKeyCommandProperty); }
            set { SetValue(IssueKeyCommandProperty, value); }
        }

        public ICommand IssueKeyHistoryCommand
        {
            get { return (ICommand)GetValue(IssueKeyHistoryCommandProperty); }
            set { SetValue(IssueKeyHistoryCommandProperty, value); }
        }

        public ICommand IssueKeyDeleteCommand
        {
            get { return (ICommand)GetValue(IssueKeyDeleteCommandProperty); }
            set { SetValue(IssueKeyDeleteCommandProperty, value); }
        }

        /// <summary>
        /// Uses the collection's default view, so other bindings to the same collection see this
        /// sort order. CustomSort takes its direction from _isSortAscend, so a new source keeps the
        /// direction the user last chose. The cast needs a ListCollectionView, which WPF supplies
        /// as the default view for IList sources.
        /// </summary>
        void CreateItems(IEnumerable newValue)
        {
            if (newValue != null)
            {
                Cvs = System.Windows.Data.CollectionViewSource.GetDefaultView(newValue);
                Cvs.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                listbox.ItemsSource = Cvs;
                System.Windows.Data.ListCollectionView lcv = (System.Windows.Data.ListCollectionView)Cvs;
                _Comparer.Reverse = !_isSortAscend;
                lcv.CustomSort = _Comparer;
            }
            else
            {
                listbox.ItemsSource = null;
            }
        }

        /// <summary>
        /// Fills the seven headers with the selected date and the six days after it. Each header
        /// goes through the Day resource format with the two-digit day of month and the abbreviated
        /// day name. Every header is reset to the control's Foreground first, which clears a
        /// highlight left from an earlier date. The loop then colours the header whose date is
        /// today. Example: if today is two days after the selected date, i is 2 and date3 gets
        /// GreenThemeBrush; if the seven days do not include today, no header is recoloured.
        /// </summary>
        void UpdateDate(DateTime newValue)
        {

            date1.Text = string.Format(SydeLix.MultiFamily.Properties.Resources.Day, newValue.Date.ToString("dd"), newValue.Date.ToString("ddd"));
            date2.Text = string.Format(SydeLix.MultiFamily.Properties.Resources.Day, newValue.Date.AddDays(1).ToString("dd"), newValue.Date.AddDays(1).ToString("ddd"));
            date3.Text = string.Format(SydeLix.MultiFamily.Properties.Resources.Day, newValue.Date.AddDays(2).ToString("dd"), newValue.Date.AddDays(2).ToString("ddd"));
            date4.Text = string.Format(SydeLix.MultiFamily.Properties.Resources.Day, newValue.Date.AddDays(3).ToString("dd"), newValue.Date.AddDays(3).ToString("ddd"));
            date5.Text = string.Format(SydeLix.MultiFamily.Properties.Resources.Day, newValue.Date.AddDays(4).ToString("dd"), newValue.Date.AddDays(4).ToString("ddd"));
            date6.Text = string.Format(SydeLix.MultiFamily.Properties.Resources.Day, newValue.Date.AddDays(5).ToString("dd"), newValue.Date.AddDays(5).ToString("ddd"));
            date7.Text = string.Format(SydeLix.MultiFamily.Properties.Resources.Day, newValue.Date.AddDays(6).ToString("dd"), newValue.Date.AddDays(6).ToString("ddd"));

            date1.Foreground = this.Foreground;
            date2.Foreground = this.Foreground;
            date3.Foreground = this.Foreground;
            date4.Foreground = this.Foreground;
            date5.Foreground = this.Foreground;
            date6.Foreground = this.Foreground;
            date7.Foreground = this.Foreground;

            for(int i=0; i<7; i++)
            {
                // Both sides are midnight values, because Date strips the time and Today has none,
                // so only the calendar day decides the match.
                if (newValue.Date.AddDays(i).Equals(DateTime.Today))
                {
                    switch(i)
                    {
                        case 0:
                            date1.Foreground = this.FindResource("GreenThemeBrush") as Brush;
                            break;
                        case 1:
                            date2.Foreground = this.FindResource("GreenThemeBrush") as Brush;
                            break;
                        case 2:
                            date3.Foreground = this.FindResource("GreenThemeBrush") as Brush;
                            break;
                        case 3:
                            date4.Foreground = this.FindResource("GreenThemeBrush") as Brush;
                            break;
                        case 4:
                            date5.Foreground = this.FindResource("GreenThemeBrush") as Brush;
                            break;
                        case 5:
                            date6.Foreground = this.FindResource("GreenThemeBrush") as Brush;
                            break;
                        case 6:
                            date7.Foreground = this.FindResource("GreenThemeBrush") as Brush;
                            break;
                        default:
                            break;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Raised by the week panel for a dragged span. The row item and the span's start and end
        /// go to the command as one Tuple, in that order.
        /// </summary>
        private void WeekViewPanel_DragSelectionEvent(object data, DateTime start, DateTime end)
        {
            if(DragSelectionCommand != null)
            {
                DragSelectionCommand.Execute(new Tuple<object, DateTime, DateTime>(data, start, end));
            }
        }

        /// <summary>
        /// Walks the logical tree from the clicked menu item up to its ContextMenu and returns the
        /// DataContext of the element the menu was opened on. If no menu is found, or the menu has
        /// no placement target, it falls back to the item saved by the last row click. The result
        /// can therefore be null if no row has been clicked yet.
        /// </summary>
        private object GetContextData(object sender)
        {
            DependencyObject d = sender as DependencyObject;
            while (d != null && !(d is ContextMenu))
            {
                d = LogicalTreeHelper.GetParent(d);
            }
            var menu = d as ContextMenu;
            var target = menu != null ? menu.PlacementTarget as FrameworkElement : null;
            return target != null ? target.DataContext : _contextData;
        }

        /// <summary>
        /// This handler and the four below share one shape: resolve the row item with
        /// GetContextData, then pass it to the handler's command if one is bound.
        /// </summary>
        private void BookingDeleteClick(object sender, RoutedEventArgs e)
        {
            if(BookingDeleteCommand != null)
            {
                BookingDeleteCommand.Execute(GetContextData(sender));
            }
        }

        private void BookingEditClick(object sender, RoutedEventArgs e)
        {
            if (BookingEditCommand != null)
            {
                BookingEditCommand.Execute(GetContextData(sender));
            }
        }
        private void IssueKeyClick(object sender, RoutedEventArgs e)
        {
            if (IssueKeyCommand != null)
            {
                IssueKeyCommand.Execute(GetContextData(sender));
            }
        }

        private void IssueKeyHistoryClick(object sender, RoutedEventArgs e)
        {
            if (IssueKeyHistoryCommand != null)
            {
                IssueKeyHistoryCommand.Execute(GetContextData(sender));
            }
        }

        private void IsssueKeyDeleteClick(object sender, RoutedEventArgs e)
        {
            if (IssueKeyDeleteCommand != null)
            {
                IssueKeyDeleteCommand.Execute(GetContextData(sender));
            }
        }
        /// <summary>
        /// Clicks whose original source is a Button return early, so such a click inside the row
        /// does not also open the menu. The row item is stored before the menu opens.
        /// PlacementTarget is set to this grid so that GetContextData reads the same item back from
        /// the menu.
        /// </summary>
        private void Brd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Button) return;

            var grid = sender as Grid;
            if (grid != null)
            {
                _contextData = grid.DataContext;
                grid.ContextMenu.PlacementTarget = grid;
                grid.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Passes the clicked button's own DataContext rather than the stored row item, so it does
        /// not depend on an earlier row click.
        /// </summary>
        private void UserInfoClick(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if(ClickUserInfoCommand != null)
            {
                ClickUserInfoCommand.Execute(b.DataContext);
            }
        }

        /// <summary>
        /// Does nothing until a view exists. Each click flips _isSortAscend, plays the matching
        /// storyboard and assigns the comparer again; reassigning CustomSort makes the view re-sort
        /// using the new Reverse value. FindResource throws if either storyboard key is missing.
        /// </summary>
        private void Sort_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Cvs != null)
            {
                if (_isSortAscend)
                {
                    _isSortAscend = false;
                    var rt = this.FindResource("stroyBoard_sortDesending") as Storyboard;
                    rt.Begin(this);
                }
                else
                {
                    _isSortAscend = true;
                    var rt = this.FindResource("stroyBoard_sortAsending") as Storyboard;
                    rt.Begin(this);
                }

                System.Windows.Data.ListCollectionView lcv = (System.Windows.Data.ListCollectionView)Cvs;
                _Comparer.Reverse = !_isSortAscend;
                lcv.CustomSort = _Comparer;
            }

        }
        /// <summary>
        /// Starts as true, so the first view sorts ascending. CreateItems reads it, so the chosen
        /// direction survives a change of ItemsSource.
        /// </summary>
        private bool _isSortAscend = true;

        /// <summary>
        /// The command receives null as its parameter, so it must gather whatever data it needs
        /// itself.
        /// </summary>
        private void Excel_Click(object sender, RoutedEventArgs e)
        {
            if (ExcelCommand != null)
            {
                ExcelCommand.Execute(null);
            }
        }
    }
}
