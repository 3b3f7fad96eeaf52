namespace SydeLix.MultiFamily.Commons.Converter
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    public sealed class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// ConverterParameter Reverse 
        /// </summary>
        public bool Reverse { get; set; }
        /// <summary>
        /// ConverterParameter (소문자 변환) true or false 값 반대로 일 경우 보이게함.
        /// </summary>
        public Visibility FalseValue { get; set; }

        // Must provide an explicit public parameterless constructor in order to use it in XAML 
        public MultiBooleanToVisibilityConverter()
        {
            this.Reverse = false;
            this.FalseValue = Visibility.Collapsed;
        }

        /// <summary>
        /// Visible when at least one value is true. Values that are not bool, such as
        /// DependencyProperty.UnsetValue, count as false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isChenk = false;
            foreach (object value in values)
            {
                if (value is bool)
                {
                    if ((bool)value)
                    {
                        isChenk = true;
                        // One true value decides the result, so the loop stops early.
                        break;
                    }
                }
            }

            if (Reverse)
            {
                // With Reverse set, any true value gives FalseValue. All false, or an empty array,
                // gives Visible.
                return isChenk == true ? this.FalseValue : Visibility.Visible;
            }
            else
            {
                return isChenk == true ? Visibility.Visible : this.FalseValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
}
