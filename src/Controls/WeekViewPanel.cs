/*
 * Lays out time-spanning item containers on a seven-day timeline and lets the user drag out a time
 * range on empty space. The window start comes from SelectedDateTime, or two days before today by
 * default, and every horizontal position is hours from that start times _hourWidth, which is
 * recomputed from the panel width on resize. Arrangement classifies each WeekItemContainer against
 * the window, packs items shorter than 12 hours into shared 12-hour areas, and records each
 * child's X for later hit tests. Mouse handlers capture the mouse, draw a SelectionAdorner while
 * dragging, and stop the selection at long items and at the current hour. On release they open a
 * context menu whose item raises DragSelectionEvent with the hour-floored range.
 */
using SydeLix.MultiFamily.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SydeLix.MultiFamily.Controls
{
    ///<summary>
    /// A custom panel to arrange it's child elements
    /// into date and hour time slots.
    ///</summary>
    public class WeekViewPanel : Panel
    {
        /// <summary>
        /// Pixels per hour: panel width / 7 days / 24 hours, e.g. 1680 px gives 10. It stays 0
        /// until the first arrange or size change, so widths and positions computed from it are 0
        /// until then.
        /// </summary>
        private double _hourWidth;
        /// <summary>
        /// Groups of short items built during each arrange pass; set to null at the start of
        /// ArrangeOverride and on a date change so the groups are rebuilt from scratch.
        /// </summary>
        private List<ShortAreaData> areaList;
        /// <summary>
        /// Ends of the selected range, floored to whole hours; null when no selection is pending,
        /// which makes Item_Click return early.
        /// </summary>
        private DateTime? time1 = null, time2 = null;
        /// <summary>
        /// Created in WeekViewPanel_Loaded only when the panel sits inside a WeekViewControl;
        /// otherwise it stays null and a finished drag opens no menu.
        /// </summary>
        private ContextMenu contextMenu;
        /// <summary>
        /// The displayed window is seven days long: EndDateTime is one second before the start of
        /// the eighth day, so an item ending exactly at that midnight counts as running past the
        /// window.
        /// </summary>
        public DateTime StartDateTime { get; private set; }
        public DateTime EndDateTime { get; private set; }
        /// <summary>
        /// True when either end of the selection falls on today's date; it picks which resource
        /// string heads the menu item.
        /// </summary>
        private bool _isTodayBooking;
        /// <summary>
        /// Property-changed callback: every new SelectedDateTime value moves the window through
        /// ChangedDate.
        /// </summary>
        private static void OnChangedSelectedDateTime(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WeekViewPanel).ChangedDate((DateTime)e.NewValue);
        }

        /// <summary>
        /// DependencyProperty for exposing the SelectedDateTime
        /// property to the Xaml markup.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty =
            DependencyProperty.Register("SelectedDateTime", typeof(DateTime),
                typeof(WeekViewPanel), new PropertyMetadata(OnChangedSelectedDateTime));

        public DateTime SelectedDateTime
        {
            get { return (DateTime)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }
        /// <summary>
        /// Full row height for a child; short items get half of it so two fit one above the other.
        /// </summary>
        private double _childHeight = 60;
        public WeekViewPanel()
        {
            // By default the window runs from the start of the day two days ago to one second
            // before the start of the fifth day ahead, e.g. with today as Wednesday: Monday 00:00
            // through Sunday 23:59:59.
            StartDateTime = DateTime.Now.Date.AddDays(-2);
            EndDateTime = DateTime.Now.Date.AddDays(0 + 5).AddSeconds(-1);

            this.SizeChanged += WeekViewPanel_SizeChanged;
            this.Loaded += WeekViewPanel_Loaded;
        }

        private void WeekViewPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The menu is attached to the enclosing WeekViewControl rather than to this panel, so
            // it covers the whole view; Control_ContextMenuOpening then blocks it while no drag is
            // active.
            WeekViewControl view = Commons.Util.FindParent<WeekViewControl>(this);
            if (view != null)
            {
                contextMenu = new ContextMenu();
                // This single item's header is later swapped between AddReservation and
                // IssueKeyRoom; other handlers reach it as Items[0].
                MenuItem menuItem = new MenuItem { Header = Properties.Resources.AddReservation };
                menuItem.Click += Item_Click;
                contextMenu.ContextMenuOpening += ContextMenu_ContextMenuOpening;
                contextMenu.Closed += ContextMenu_Closed;
                contextMenu.Items.Add(menuItem);
                contextMenu.HorizontalOffset = -20;

                view.ContextMenu = contextMenu;
                view.ContextMenuOpening += Control_ContextMenuOpening;
            }
        }

        protected override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            return base.CreateUIElementCollection(logicalParent);
        }
        /// <summary>
        /// Measures each WeekItemContainer with a width derived from its overlap with the window
        /// and tags it with a ContainerType; other children are not measured. It returns the
        /// offered constraint unchanged, so the panel claims all the space it is given.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            foreach (var item in this.InternalChildren)
            {
                WeekItemContainer container = item as WeekItemContainer;

                if (container != null)
                {
                    double measureWidth = 0;
                    // WITHIN: the item lies wholly inside the window. Under 12 hours it is flagged
                    // short and measured 30 px wide; otherwise it gets its full length in hours
                    // times _hourWidth.
                    if (container.StartTime >= this.StartDateTime && container.EndTime <= this.EndDateTime)
                    {
                        container.ContainerType = WeekItemContainerType.WITHIN;
                        if ((container.EndTime - container.StartTime).TotalHours < 12)
                        {
                            container.IsShort = true;
                            measureWidth = 30;
                        }
                        else
                        {

                            measureWidth = (container.EndTime - container.StartTime).TotalHours * _hourWidth;
                        }
                    }
                    else if (container.StartTime < this.StartDateTime && container.EndTime > this.EndDateTime)
                    {
                        measureWidth = (container.EndTime - container.StartTime).TotalHours * _hourWidth;
                        container.ContainerType = WeekItemContainerType.ALLWEEK;
                    }
                    else if (container.StartTime < this.StartDateTime && container.EndTime <= this.EndDateTime)
                    {
                        measureWidth = (container.EndTime - this.StartDateTime).TotalHours * _hourWidth;
                        container.ContainerType = WeekItemContainerType.PREVIEWSTART;

                    }
                    else if (container.StartTime >= this.StartDateTime && container.EndTime > this.EndDateTime)
                    {
                        measureWidth = (this.EndDateTime - container.StartTime).TotalHours * _hourWidth;
                        container.ContainerType = WeekItemContainerType.AFTEREND;
                    }
                    // Clamps the negative widths of items wholly outside the window to 0; new Size
                    // with a negative width would throw.
                    if (measureWidth < 0)
                    {
                        measureWidth = 0;
                    }

                    // Height is left unconstrained; arrange sets the real row height.
                    container.Measure(new Size(measureWidth, double.PositiveInfinity));
                }

            }
            return constraint;
        }

        /// <summary>
        /// Positions each container. Its x is hours from StartDateTime times _hourWidth, its
        /// vertical offset comes from short-area packing, and its width follows the same window
        /// classification as MeasureOverride.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            // Fallback when no SizeChanged has set the hour width yet: 7 days of 24 hours spread
            // across the arrange width.
            if (_hourWidth == 0)
            {
                this._hourWidth = arrangeSize.Width / 7 / 24;
            }

            // Discards the previous pass's short-item groups so they are rebuilt in child order.
            this.areaList = null;
            foreach (UIElement item in this.InternalChildren)
            {

                WeekItemContainer container = item as WeekItemContainer;
                if (container != null)
                {
                    double xhour = 0;
                    double x = 0;
                    double width = 0;
                    double childHeight = this._childHeight;
                    if (container.StartTime >= this.StartDateTime && container.EndTime <= this.EndDateTime)
                    {
                        container.ContainerType = WeekItemContainerType.WITHIN;
                        if ((container.EndTime - container.StartTime).TotalHours < 12)
                        {

                            container.IsShort = true;

                            // Short items are drawn half of a 12-hour span wide, e.g. 60 px at 10
                            // px/h, so two sit side by side in one 12-hour area.
                            width = _hourWidth * 12 / 2;
                        }
                        else
                            width = (container.EndTime - container.StartTime).TotalHours * _hourWidth;
                    }
                    else if (container.StartTime < this.StartDateTime && container.EndTime > this.EndDateTime)
                    {
                        width = (container.EndTime - container.StartTime).TotalHours * _hourWidth;
                        // An item covering the whole window fills the full arrange width.
                        width = arrangeSize.Width;
                        container.ContainerType = WeekItemContainerType.ALLWEEK;

                    }
                    else if (container.StartTime < this.StartDateTime && container.EndTime <= this.EndDateTime)
                    {
                        width = (container.EndTime - this.StartDateTime).TotalHours * _hourWidth;
                        container.ContainerType = WeekItemContainerType.PREVIEWSTART;

                    }
                    else if (container.StartTime >= this.StartDateTime && container.EndTime > this.EndDateTime)
                    {
                        width = (this.EndDateTime - container.StartTime).TotalHours * _hourWidth;
                        container.ContainerType = WeekItemContainerType.AFTEREND;
                    }
                    if (width < 0)
                    {
                        width = 0;
                    }

                    // Items starting before the window keep x = 0; otherwise, e.g., a start 26 h
                    // after StartDateTime at 10 px/h gives x = 260.
                    if (container.StartTime >= StartDateTime)
                        xhour = (container.StartTime - StartDateTime).TotalHours * _hourWidth;
                    // Short items are placed by ShortAreaInsert within a 12-hour area (120 px at
                    // 10 px/h) and get half the row height.
                    if (container.IsShort)
                    {
                        (xhour, x) = ShortAreaInsert(xhour, _hourWidth * 12, container);
                        childHeight = _childHeight / 2;
                    }
                    else
                    {
                        // A long item whose x falls inside an already built short area is pushed
                        // to that area's right edge, e.g. area 100–220 and x 150 gives 220. Only
                        // areas built from earlier children in the collection are checked.
                        ValidShortArea(ref xhour, xhour);
                    }
                    // X is stored for ValidChildPosition, which hit-tests drag positions against
                    // long items.
                    container.X = xhour;
                    // The second value from ShortAreaInsert is the vertical offset inside the row,
                    // not a horizontal one.
                    item.Arrange(new Rect(xhour, x, width, childHeight));
                }
            }
            return arrangeSize;
        }


        /// <summary>
        /// Recomputes the hour scale from the new width and forces a fresh measure, arrange and
        /// render so all positions follow it.
        /// </summary>
        private void WeekViewPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this._hourWidth = e.NewSize.Width / 7 / 24;
            InvalidateMeasure();
            InvalidateArrange();
            InvalidateVisual();

        }

        /// <summary>
        /// Moves the window to start at the new value, seven days long less one second, and drops
        /// the short-item groups before relayout. The value is used as given, with no rounding to
        /// midnight.
        /// </summary>
        private void ChangedDate(DateTime newValue)
        {
            StartDateTime = newValue;
            EndDateTime = newValue.AddDays(7).AddSeconds(-1);
            this.areaList = null;
            InvalidateMeasure();
            InvalidateArrange();
            InvalidateVisual();
        }
        /// <summary>
        /// Returns false when cur lies inside any short area's [XStart, XEnd], edges included;
        /// output is then set to that area's XEnd, or to its XStart when increase is true. The
        /// first matching area wins; with no areas, output is untouched and true is returned.
        /// </summary>
        private bool ValidShortArea(ref double output, double cur, bool increase = false)
        {
            bool validStart = true;
            if (areaList != null)
            {
                foreach (var area in areaList)
                {
                    if (area.XStart <= cur && area.XEnd >= cur)
                    {
                        validStart = false;
                        if (increase)
                        {
                            output = area.XStart;
                            break;
                        }
                        else
                        {
                            output = area.XEnd;
                            break;
                        }
                    }
                }
            }
            return validStart;
        }

        /// <summary>
        /// Hit-tests cur against the span [X, X + ActualWidth] of every long child. On a hit it
        /// returns false and sets output to the edge the caller should stop at: the child's left
        /// edge when increase (moving right) is true, its right edge otherwise. Short children
        /// never block.
        /// </summary>
        private bool ValidChildPosition(ref double output, double cur, bool increase = false)
        {
            bool valid = true;
            foreach (var item in this.InternalChildren)
            {
                WeekItemContainer child = item as WeekItemContainer;
                if (child != null && !child.IsShort)
                {
                    if (cur >= child.X && cur <= child.X + child.ActualWidth)
                    {
                        if (increase)
                            output = child.X;
                        else
                        {
                            output = child.X + child.ActualWidth;
                        }
                        valid = false;
                        break;
                    }
                }
            }
            return valid;
        }
        /// <summary>
        /// Groups a short item into a 12-hour area and returns its (x, vertical offset) within the
        /// row.
        /// </summary>
        private (double, double) ShortAreaInsert(double xHour, double areaWidth, WeekItemContainer container)
        {
            // First short item of the pass: starts the list with an area that begins at this
            // item's start time and spans 12 hours and areaWidth pixels.
            if (areaList == null || areaList.Count <= 0)
            {
                areaList = new List<ShortAreaData>();
                ShortAreaData area = new ShortAreaData { StartTime = container.StartTime };
                area.EndTime = container.StartTime.AddHours(12);
                area.XStart = xHour;
                area.XEnd = xHour + areaWidth;
                area.Containers = new List<WeekItemContainer> { container };

                areaList.Add(area);
                return (xHour, 0);
            }
            else
            {
                // An item joins an existing area only if its whole span fits inside that area's 12
                // hours; otherwise it falls through and starts a new area.
                var data = areaList.FirstOrDefault(o => o.StartTime <= container.StartTime && o.EndTime >= container.EndTime);
                if (data != null)

                {
                    if (data.Containers.Contains(container))
                    {
                        // Only the earliest member sets the area's pixel bounds, so the area
                        // follows that item when it is arranged again.
                        if (data.Containers.OrderBy(o => o.StartTime).First().Equals(container))
                        {
                            data.XStart = xHour;
                            data.XEnd = xHour + areaWidth;
                            L.Info(L.T.APP, $"upate X {xHour} , {xHour + areaWidth}");
                        }

                    }
                    else
                    {
                        data.Containers.Add(container);
                    }
                    // The slot follows insertion order, using half the area width and half the row
                    // height (30): index 0 is top-left, 1 bottom-left, 2 top-right, and 3 and
                    // above bottom-right. E.g. XStart 260 and areaWidth 120 give index 2 the
                    // position (320, 0).
                    int index = data.Containers.IndexOf(container);
                    if (index == 0)
                        return (data.XStart, 0);
                    else if (index == 1)
                        return (data.XStart, _childHeight / 2);
                    else if (index == 2)
                        return (data.XStart + areaWidth / 2, 0);
                    else
                        return (data.XStart + areaWidth / 2, _childHeight / 2);
                }
            }
            // No area contains this item, so it starts its own area at its own x.
            ShortAreaData area2 = new ShortAreaData { StartTime = container.StartTime };
            area2.EndTime = container.StartTime.AddHours(12);
            area2.XStart = xHour;
            area2.XEnd = xHour + areaWidth;
            area2.Containers = new List<WeekItemContainer> { container };

            areaList.Add(area2);

            return (xHour, 0);

        }


        /// <summary>
        /// Raised from the menu item with the DataContext and the selected range, earlier time
        /// first.
        /// </summary>
        public event Action<object, DateTime, DateTime> DragSelectionEvent;


        /// <summary>
        /// Starts a drag only for left presses on the panel's own background, not on its children.
        /// A press on a long item sets _isInValidStarted and starts nothing. A press left of the
        /// current hour either snaps the start to the current hour, when now lies inside the
        /// window, or starts nothing.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.Source is WeekViewPanel && e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                _isInValidStarted = false;
                _isCutAdorner = false;
                _isBeforeCurrentStart = false;
                var pos = e.GetPosition(this);
                double newStartX = pos.X;
                if (ValidChildPosition(ref newStartX, newStartX))
                {
                    _isInValidStarted = false;
                }
                else
                {
                    _isInValidStarted = true;
                    return;
                }
                if (_hourWidth != 0)
                {
                    // Current time floored to the hour; e.g. window start Monday 00:00, now
                    // Wednesday 14:30 and 10 px/h give a span of 62 h and a currentTimePoint of
                    // 620.
                    DateTime time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
                    TimeSpan span = time - StartDateTime;
                    double currentTimePoint = span.TotalMinutes / 60.0 * _hourWidth;
                    if (pos.X <= currentTimePoint)
                    {
                        _isBeforeCurrentStart = true;
                        // The press is in the past part of a window that contains now, so the drag
                        // begins at the current hour's x instead of the pressed point.
                        if (StartDateTime <= time && EndDateTime >= time)
                        {
                            _startPoint = new Point(currentTimePoint, 0);
                            _isDraging = true;
                            // Capturing keeps move and release events coming to the panel even
                            // when the pointer leaves it.
                            CaptureMouse();
                            e.Handled = true;
                            return;
                        }
                        // Now lies after the window's end here, so no drag starts and the press
                        // goes to the base handler.
                        base.OnPreviewMouseDown(e);
                        return;
                    }
                }
                _startPoint = pos;
                _isDraging = true;
                CaptureMouse();
                e.Handled = true;
            }
            else
            {
                base.OnPreviewMouseDown(e);
            }
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Releasing capture raises LostMouseCapture first, so OnLostMouseCapture still sees
            // the original _startPoint before it is reset below.
            ReleaseMouseCapture();
            _startPoint = new Point(0, 0);
            base.OnMouseLeftButtonUp(e);
            if (_isDraging)
            {
                _isDraging = false;

            }
        }
        /// <summary>
        /// Ends a drag. A selection narrower than one hour, or one begun in the past part of the
        /// window with nothing drawn, is discarded along with its adorner. Otherwise, when
        /// DragSelectionEvent has subscribers, the range is floored to hours and the context menu
        /// opens to confirm it.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (_isDraging)
            {
                if (!_isInValidStarted)
                {
                    _isDraging = false;
                    var pos = Mouse.GetPosition(this);

                    if ((_isBeforeCurrentStart && _selectionAdorner == null) || Math.Abs(_startPoint.X - pos.X) < _hourWidth)
                    {
                        if (_selectionAdorner != null)
                        {
                            _selectionAdorner.Destroy();
                            _selectionAdorner = null;
                        }
                        time1 = null;
                        time2 = null;
                        return;
                    }
                    if (DragSelectionEvent != null)
                    {
                        // Hours are floored from the pixel x, e.g. x 625 at 10 px/h gives
                        // StartDateTime + 62 h. _currentPoint is the last accepted move position,
                        // so a stop at an item's edge is respected.
                        time1 = StartDateTime.AddHours(Math.Floor(_startPoint.X / _hourWidth));
                        time2 = StartDateTime.AddHours(Math.Floor(_currentPoint.X / _hourWidth));
                        // If either end falls on today's date, the menu item switches to the
                        // IssueKeyRoom resource.
                        _isTodayBooking = DateTime.Now.Date == time1.Value.Date || DateTime.Now.Date == time2.Value.Date;
                        if (contextMenu != null)
                        {
                            MenuItem item = contextMenu.Items[0] as MenuItem;
                            if (_isTodayBooking)
                                item.Header = Properties.Resources.IssueKeyRoom;
                            else
                                item.Header = Properties.Resources.AddReservation;
                            // Opened directly here, because the ContextMenuOpening handlers block
                            // right-click opening whenever no drag is active.
                            contextMenu.IsOpen = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises DragSelectionEvent with the range in ascending order, so a right-to-left drag
        /// still gives start before end. Does nothing once the times have been cleared.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {


            if (time1 == null || time2 == null)
                return;
            if (time1 > time2)
                this.DragSelectionEvent(this.DataContext, time2.Value, time1.Value);
            else
                this.DragSelectionEvent(this.DataContext, time1.Value, time2.Value);
        }


        /// <summary>
        /// Closing the menu, whether or not its item was clicked, removes the selection rectangle
        /// and clears the pending range.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (_selectionAdorner != null)
            {
                _selectionAdorner.Destroy();
                _selectionAdorner = null;
            }
            time1 = null;
            time2 = null;
        }
        /// <summary>
        /// Fetched on the first drawn move and reused afterwards.
        /// </summary>
        private AdornerLayer _adornerLayer;

        /// <summary>
        /// _startPoint and _currentPoint are the drag's anchor and its moving end, in panel
        /// coordinates.
        /// </summary>
        private Point _startPoint, _currentPoint;
        private bool _isDraging;
        private bool _isInValidStarted;
        /// <summary>
        /// True while the moving end is held at a long item's edge, whose x is kept in _lastCutX.
        /// </summary>
        private bool _isCutAdorner;
        private bool _isBeforeCurrentStart;
        private double _lastCutX;
        /// <summary>
        /// Refreshes the header before the menu shows and cancels the opening while no drag is
        /// active.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {


            MenuItem item = contextMenu.Items[0] as MenuItem;
            if (_isTodayBooking)
                item.Header = Properties.Resources.IssueKeyRoom;
            else
                item.Header = Properties.Resources.AddReservation;
            if (!_isDraging)
                e.Handled = true;
        }
        /// <summary>
        /// Handling the event while no drag is active stops a plain right-click on the view from
        /// opening the menu.
        /// </summary>
        private void Control_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!_isDraging)
                e.Handled = true;
        }
        private SelectionAdorner _selectionAdorner;
        /// <summary>
        /// While dragging, updates the moving end and the selection rectangle. Positions at or left
        /// of the current hour are ignored, and the end stops at the near edge of any long item it
        /// reaches.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {

            base.OnPreviewMouseMove(e);
            var pos = Mouse.GetPosition(this);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (_isDraging)
                {
                    DateTime time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
                    TimeSpan span = time - StartDateTime;
                    double currentTimePoint = span.TotalMinutes / 60.0 * _hourWidth;
                    if (pos.X <= currentTimePoint)
                        return;
                    // Direction of travel; reversed when the drag began on an item.
                    bool validIncrease = _startPoint.X < pos.X;
                    if (_isInValidStarted)
                    {
                        validIncrease = !validIncrease;
                    }
                    // Once the end is held at an item's edge, moves further in the same direction
                    // are ignored so the selection cannot jump past the item; moving back releases
                    // it.
                    if (_isCutAdorner && validIncrease)
                    {
                        if (_lastCutX < pos.X)
                            return;
                    }
                    if (_isCutAdorner && !validIncrease)
                    {
                        if (_lastCutX > pos.X)
                            return;
                    }
                    // ValidChildPosition writes the blocking item's near edge into _lastCutX only
                    // on a hit; on a miss, _lastCutX keeps its previous value.
                    if (ValidChildPosition(ref _lastCutX, pos.X, validIncrease))
                    {
                        _isCutAdorner = false;
                        if (_isInValidStarted)
                        {
                            _startPoint.X = _lastCutX;
                        }
                        _currentPoint = pos;
                        // Keeps the end within 0 and the panel's desired width.
                        if (_currentPoint.X <= 0)
                        {
                            _currentPoint.X = 0;
                        }
                        if (_currentPoint.X >= this.DesiredSize.Width)
                            _currentPoint.X = this.DesiredSize.Width;

                    }
                    else
                    {
                        // On a hit the end is pinned to the item's edge without redrawing: the
                        // adorner keeps its last shape, but a release uses this x.
                        _currentPoint.X = _lastCutX;
                        _isCutAdorner = true;
                        if (_isInValidStarted)
                            _isCutAdorner = false;
                        return;
                    }

                    // The moving end sits at the top and the anchor at full height, so the
                    // rectangle spans the panel's whole height.
                    _currentPoint.Y = 0;
                    _startPoint.Y = this.DesiredSize.Height;
                    if (_adornerLayer == null)
                    {
                        _adornerLayer = AdornerLayer.GetAdornerLayer(this as Visual);
                    }

                    // One adorner per drag; it is removed on discard or when the menu closes.
                    if (_selectionAdorner == null)
                    {
                        _selectionAdorner = new SelectionAdorner(this, _startPoint, _currentPoint, _adornerLayer);
                    }
                    time1 = StartDateTime.AddHours(Math.Floor(_startPoint.X / _hourWidth));
                    time2 = StartDateTime.AddHours(Math.Floor(_currentPoint.X / _hourWidth));
                    _selectionAdorner.UpdatePoints(_startPoint, _currentPoint, time1.Value, time2.Value);
                    _adornerLayer.Update();
                }
            }
        }
    }



    /// <summary>
    /// Draws the drag selection as a translucent rectangle over the adorned panel, labelling the
    /// earlier time IN and the later time OUT.
    /// </summary>
    public class SelectionAdorner : Adorner
    {
        private AdornerLayer _adornerLayer;
        private Point _current, _start;
        private DateTime _time1, _time2;
        /// <summary>
        /// Adds itself to the given layer at construction; Destroy removes it again.
        /// </summary>
        public SelectionAdorner(UIElement adornedElement, Point start, Point cur, AdornerLayer adl) : base(adornedElement)
        {
            _current = cur;
            _start = start;
            this._adornerLayer = adl;
            _adornerLayer.Add(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Building the rect from two corners works in either drag direction.
            Rect rect = new Rect(_start, _current);
            SolidColorBrush brush = new SolidColorBrush(Colors.LightSkyBlue);
            brush.Opacity = 0.3;
            var pen = new Pen(new SolidColorBrush(Colors.CadetBlue), 1);
            drawingContext.DrawRectangle(brush, pen, rect);
            CultureInfo ciCurr = CultureInfo.CurrentCulture;
            Typeface typeface = new Typeface("Malgun Gothic");
            // Pixels per DIP, so the text is sized for the current display scaling.
            double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            SolidColorBrush solidColorBrush = new SolidColorBrush(Colors.White);
            // The earlier time is labelled IN near the rectangle's top left and the later one OUT
            // at the bottom right, right-aligned to that edge and 20 px above the bottom (y 40 for
            // a 60 px tall rectangle). For a right-to-left drag the two points swap roles.
            if (_time1 < _time2)
            {
                FormattedText text = new FormattedText($"IN : {_time1.ToString("d")} {_time1.ToString("t")}", ciCurr, FlowDirection.LeftToRight, typeface, 10d, solidColorBrush, dpi);

                FormattedText text2 = new FormattedText($"OUT : {_time2.ToString("d")} {_time2.ToString("t")}", ciCurr, FlowDirection.LeftToRight, typeface, 10d, solidColorBrush, dpi);

                drawingContext.DrawText(text, new Point(_start.X + 5, 5));
                drawingContext.DrawText(text2, new Point(_current.X - text2.Width, rect.Height - 20));
            }
            else
            {
                FormattedText text = new FormattedText($"IN : {_time2.ToString("d")} {_time2.ToString("t")}", ciCurr, FlowDirection.LeftToRight, typeface, 10d, solidColorBrush, dpi);

                FormattedText text2 = new FormattedText($"OUT : {_time1.ToString("d")} {_time1.ToString("t")}", ciCurr, FlowDirection.LeftToRight, typeface, 10d, solidColorBrush, dpi);

                drawingContext.DrawText(text, new Point(_current.X + 5, 5));
                drawingContext.DrawText(text2, new Point(_start.X - text2.Width, rect.Height - 20));

            }
        }

        /// <summary>
        /// Stores the new corners and times; the caller also updates the layer after this returns.
        /// </summary>
        internal void UpdatePoints(Point startPoint, Point currentPoint, DateTime time1, DateTime time2)
        {
            this._start = startPoint;
            this._current = currentPoint;
            this._adornerLayer.Update();
            _time1 = time1;
            _time2 = time2;
        }

        internal void Destroy()
        {
            _adornerLayer.Remove(this);
        }
    }
}
