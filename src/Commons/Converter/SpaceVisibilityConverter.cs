namespace SydeLix.MultiFamily.Commons.Converter
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// A display line that starts with SPACE is a sub-line of the line above it (the card-read
    /// dialog's issued card count): its bullet is collapsed, so the line stands indented under the
    /// one before. Any other line shows its bullet.
    /// </summary>
    public class SpaceVisibilityConverter : IValueConverter
    {
        public const string SPACE = "    ";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text && text.StartsWith(SPACE) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
