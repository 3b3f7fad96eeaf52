/*
 * A user control that exposes a nullable SelectedDate dependency property, which binds two-way by
 * default. When the inner DatePicker changes, its date is joined with the time of day already
 * held. For example, picking 5 March while SelectedDate is 1 March 14:30 gives 5 March 14:30.
 * Clearing the picker gives null, because null plus a TimeSpan stays null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Controls
{
    public partial class DateTimePicker : UserControl
    {
        public DateTimePicker() => InitializeComponent();

        private static void OnChangedSelecteDate(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as DateTimePicker).SelectedDate = (DateTime?)e.NewValue;

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        /// <summary>
        /// BindsTwoWayByDefault lets a binding on SelectedDate receive the control's changes
        /// without setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(nameof(SelectedDate), typeof(DateTime?), typeof(DateTimePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChangedSelecteDate));

        /// <summary>
        /// The picker holds only the date, so the time of day already chosen is kept.
        /// </summary>
        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e) => this.SelectedDate = (sender as DatePicker).SelectedDate?.Date + (this.SelectedDate?.TimeOfDay ?? TimeSpan.Zero);
    }
}
