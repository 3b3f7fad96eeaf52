/*
 * Restricts what can be typed into a DatePicker and clears its date when the text is blanked.
 * Typed input is filtered in PreviewTextInput. When focus leaves with empty or whitespace text,
 * the selected date is set to null.
 */
namespace SydeLix.MultiFamily.Commons.Behavior
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 일자선택 컨트롤 처리
    /// </summary>
    public class DataPickerExtensionBehavior : Behavior<DatePicker>
    {
        /// <summary>
        /// Matches any run of characters other than digits, '.' and '-'.
        /// </summary>
        private Regex _regex = new Regex("[^0-9.-]+");

        #region Behavior 동작 메서드들..
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            base.AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
            base.OnDetaching();
        }
        #endregion      

        #region UI 이벤트들..
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            base.AssociatedObject.PreviewTextInput += new TextCompositionEventHandler(AssociatedObject_PreviewTextInput);
            base.AssociatedObject.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(AssociatedObject_PreviewLostKeyboardFocus);
        }

        private void AssociatedObject_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(base.AssociatedObject.Text))
            {
                base.AssociatedObject.SelectedDate = null;
            }
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled blocks input holding any character outside that set, except that a lone '/'
            // is let through. For example, '5' and '/' pass, while 'a' is blocked.
            e.Handled = e.Text != "/" && e.Text != "-" && this._regex.IsMatch(e.Text);
        }
        #endregion
    }
}
