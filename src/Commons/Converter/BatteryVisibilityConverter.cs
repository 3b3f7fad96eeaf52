/*
 * Maps a battery percentage to the visibility of one of several battery images, chosen by
 * ConverterParameter. A numeric value shows the matching level image and the 'known' image. A
 * null, blank or non-numeric value shows only the 'unknown' image. It converts one way only.
 */
namespace SydeLix.MultiFamily.Commons.Converter
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// 배터리 양에 따른 컨버터
    /// </summary>
    public class BatteryVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return VisibleUnknown(parameter);
            }
                
            double battery;
            // Parsing takes no format provider, so it uses the thread's current culture rather
            // than the culture argument.
            if (double.TryParse(value.ToString(), out battery))
            {
                switch (parameter as string)
                {
                    case "known":
                        // 값을 알고 있을때
                        return Visibility.Visible;
                    case "unknown":
                        // 값을 모를때
                        return Visibility.Collapsed;
                    case "full": // 건전지 3개.
                        // The bands meet without gaps: 80 shows full, 79.9 and 30 show middle, and
                        // 29.9 shows low. Values below 0 or above 100 still fall into low or full.
                        if (battery >= 80) { return Visibility.Visible; }    // 80% ~ 100% Full
                        else { return Visibility.Collapsed; }
                    case "middle": // 건전지 2개
                        if (battery >= 30 && battery < 80) { return Visibility.Visible; }   // 30% ~ 80% 사이
                        else { return Visibility.Collapsed; }
                    case "low": // 건전지 1개
                        if (battery < 30) { return Visibility.Visible; } // 0% ~ 30% 사이
                        else { return Visibility.Collapsed; }
                    default:
                        // An unrecognised parameter falls back to VisibleUnknown, which collapses
                        // it because it is not 'unknown'.
                        return VisibleUnknown(parameter);
                }
            }
            else
            {
                return VisibleUnknown(parameter);
            }
        }

        private static object VisibleUnknown(object parameter)
        {
            //기본적으로 unknown이 없기 때문에 null올때는 unknown이미지 보여준다
            if (parameter.ToString() == "unknown")
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
