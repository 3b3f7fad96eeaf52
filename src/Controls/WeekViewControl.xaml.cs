/*
 * Defines an items control that wraps every item in a WeekItemContainer. That container carries
 * the item's start and end times, a container type, a short flag and an X position. A plain record
 * type groups a span of such containers with its bounds and times.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Controls
{
    /// <summary>
    /// A plain property bag with no checks: nothing keeps XStart below XEnd, StartTime before
    /// EndTime, or Containers non-null.
    /// </summary>
    public class ShortAreaData
    {
        public double XStart { get; set; }
        public double XEnd { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public List<WeekItemContainer> Containers { get; set; }
    }

    public class WeekViewControl : ItemsControl
    {
        /// <summary>
        /// Registered without metadata, so the value starts at DateTime's default and setting it
        /// triggers no callback in this class.
        /// </summary>
        public static DependencyProperty SelectDateTimeProperty = DependencyProperty.Register(nameof(SelectDateTime), typeof(DateTime), typeof(WeekViewControl));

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

        /// <summary>
        /// Makes the ItemsControl generate a WeekItemContainer for each item instead of the default
        /// ContentPresenter, so every generated element carries the properties below.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new WeekItemContainer();
        }
    }

    public class WeekItemContainer : ListBoxItem
    {
        public DateTime StartTime
        {
            get
            {
                return (DateTime)this.GetValue(StartTimeProperty);
            }
            set
            {
                this.SetValue(StartTimeProperty, value);
            }
        }

        public DateTime EndTime
        {
            get
            {
                return (DateTime)this.GetValue(EndTimeProperty);
            }
            set
            {
                this.SetValue(EndTimeProperty, value);
            }
        }

        public WeekItemContainerType ContainerType
        {
            get
            {
                return (WeekItemContainerType)this.GetValue(ContainerTypeProperty);
            }
            set
            {
                this.SetValue(ContainerTypeProperty, value);
            }
        }

        public bool IsShort
        {
            get
            {
                return (bool)this.GetValue(IsShortProperty);
            }
            set
            {
                this.SetValue(IsShortProperty, value);
            }
        }

        /// <summary>
        /// These are registered without metadata, so StartTime and EndTime start at DateTime's
        /// default and IsShort at false until something sets them.
        /// </summary>
        public static DependencyProperty StartTimeProperty =
                    DependencyProperty.Register("StartTime",
                                typeof(DateTime),
                                typeof(WeekItemContainer));
        public static DependencyProperty EndTimeProperty =
                    DependencyProperty.Register("EndTime",
                                typeof(DateTime),
                                typeof(WeekItemContainer));
        public static DependencyProperty ContainerTypeProperty =
                    DependencyProperty.Register("ContainerType",
                                typeof(WeekItemContainerType),
                                typeof(WeekItemContainer));

        public static DependencyProperty IsShortProperty = DependencyProperty.Register("IsShort", typeof(bool), typeof(WeekItemContainer));

        /// <summary>
        /// A plain CLR property rather than a dependency property, so it raises no change
        /// notification, and only code in this assembly can set it.
        /// </summary>
        public double X { get; internal set; }
    }
}
