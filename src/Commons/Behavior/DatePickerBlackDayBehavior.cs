/*
 * Applies a bindable list of blackout date ranges to a DatePicker. The list is pushed whenever the
 * property changes and again on Loaded, because a change that arrives before the behavior is
 * attached finds no control and is dropped. Each apply clears the old blackout dates. For each
 * range, it first moves the selected date out of the range if the range covers it, then adds the
 * range. A null list just clears the blackout dates.
 */
namespace SydeLix.MultiFamily.Commons.Behavior
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    /// <summary>
    /// DatePicker black day Behavior
    /// </summary>
    public class DatePickerBlackDayBehavior : Behavior<DatePicker>
    {
        #region 바인딩 구성 요소..
        /// <summary>
        /// The callback fires only when the bound value is replaced with another list. Adding items
        /// to the same List instance does not reapply it.
        /// </summary>
        public static readonly DependencyProperty BlackoutDateRangesProperty = DependencyProperty.Register("BlackoutDateRanges", typeof(List<CalendarDateRange>), typeof(DatePickerBlackDayBehavior), new PropertyMetadata(OnChangedBlackoutDates));
        private static void OnChangedBlackoutDates(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        {
            (d as DatePickerBlackDayBehavior).SetBlackout(e.NewValue);
        }

        public List<CalendarDateRange> BlackoutDateRanges
        {
            get { return GetValue(BlackoutDateRangesProperty) as List<CalendarDateRange>; }
            set { this.SetValue(BlackoutDateRangesProperty, value); }
        }
        #endregion

        #region 일자 선택시 Blackout 처리
        // 일자 선택시 Blackout 처리
        private void SetBlackout(object value)
        {
            try
            {
                if (this.AssociatedObject != null)
                {
                    List<CalendarDateRange> blackoutDateRanges = value as List<CalendarDateRange>;
                    if (blackoutDateRanges != null)
                    {
                        this.AssociatedObject.BlackoutDates.Clear();
                        for (int i = 0; i < blackoutDateRanges.Count; ++i)
                        {
                            // The selection must be moved before the range is added, because a
                            // Calendar rejects a blackout range that contains its selected date
                            // with an exception.
                            if (this.AssociatedObject.SelectedDate.HasValue)
                            {
                                // Compares dates only, so time parts of the range ends or of the
                                // selection do not matter. Both ends are inclusive.
                                if (blackoutDateRanges[i].Start.Date <= this.AssociatedObject.SelectedDate.Value.Date && blackoutDateRanges[i].End.Date >= this.AssociatedObject.SelectedDate.Value.Date)
                                {
                                    // The first range moves the date to the day after its End, the
                                    // others to the day before their Start. Example: selected 5th,
                                    // first range 3rd–7th gives the 8th. The date lands just
                                    // outside the range.
                                    if (i == 0)
                                    {
                                        this.AssociatedObject.SelectedDate = blackoutDateRanges[i].End.Date.AddDays(1);
                                    }
                                    else
                                    {
                                        this.AssociatedObject.SelectedDate = blackoutDateRanges[i].Start.Date.AddDays(-1);
                                    }
                                }
                            }

                            // A failure while adding one range is passed to L.Error and that range
                            // is skipped, so the rest of the list is still applied.
                            try
                            {
                                this.AssociatedObject.BlackoutDates.Add(blackoutDateRanges[i]);
                            }
                            catch(Exception ex)
                            {
                                L.Error(L.T.APP, string.Format("{0}", ex), "SetBlackout");
                            }
                        }
                    }
                    else
                    {
                        this.AssociatedObject.BlackoutDates.Clear();
                    }
                }
                else if (this.AssociatedObject != null)
                {
                    this.AssociatedObject.BlackoutDates.Clear();
                }
            }
            catch (Exception ex)
            {
                // Any other failure is passed to L.Error and then rethrown, so the code that set
                // the property or raised Loaded still sees it.
                L.Error(L.T.APP, string.Format("{0}", ex), "SetBlackout");
                throw;
            }
        }
        #endregion

        #region Behavior 동작 메서드들..
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            base.OnDetaching();
        }
        #endregion      

        #region UI 이벤트들..
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Reapplies the current list now that the control is ready, which covers values bound
            // before attach.
            this.SetBlackout(this.BlackoutDateRanges);
        }
        #endregion
    }
}
