namespace SydeLix.MultiFamily.Commons.Converter
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Boolean to Visibility converter.
    /// </summary>
    public sealed class BooleanToVisibilityConverterEx : IValueConverter
    {
        #region Properties
        /// <summary>
        /// ConverterParameter Reverse 
        /// </summary>
        public bool Reverse { get; set; }

        /// <summary>
        /// ConverterParameter (소문자 변환) true or false 값 반대로 일 경우 보이게함.
        /// </summary>
        public Visibility FalseValue { get; set; }

        // Must provide an explicit public parameterless constructor in order to use it in XAML 
        public BooleanToVisibilityConverterEx()
        {
            this.Reverse = false;
            this.FalseValue = Visibility.Collapsed;
        }
        #endregion 

        #region Methods 
        /// <summary>
        /// 값을 반환
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a missing value and any type other than bool are all treated as false.
            bool isChenk = false;
            if (value is bool)
            {
                isChenk = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullable = (bool?)value;
                isChenk = nullable.HasValue ? nullable.Value : false;
            }

            if (this.Reverse)
            {
                // With Reverse set, false gives Visible and true gives FalseValue.
                return isChenk == false ? Visibility.Visible : this.FalseValue;
            }
            else
            {
                return isChenk == true ? Visibility.Visible : this.FalseValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true. Hidden and Collapsed both give false, whatever
            // Reverse is set to.
            if(value is Visibility)
            {
                return (Visibility)value == Visibility.Visible;
            }
            return false;
        }
        #endregion
    }
}
