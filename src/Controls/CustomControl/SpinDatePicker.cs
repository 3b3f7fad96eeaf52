/*
 * Time editor for the hours and minutes of a DateTime. A template text box shows Date as HH:mm,
 * and typing is filtered by a character regex. When the box loses focus, a valid 24-hour time is
 * written back into Date on the same day with zero seconds; anything else is replaced by the
 * current time text. The up and down repeat buttons do not change Date themselves: they only
 * execute the bound UpCommand and DownCommand. Template parts are cached in OnApplyTemplate, and
 * their handlers are attached in the Loaded handler.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// Each of the three named parts is null-checked before handlers are attached or text is
    /// written, so a template missing one loses only that feature.
    /// </summary>
    [TemplatePart(Name = "PART_UpArrow", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_DownArrow", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_Input", Type = typeof(TextBox))]
    public class SpinDatePicker : Control
    {
        /// <summary>
        /// Executed with a null parameter on each Click of PART_UpArrow. A RepeatButton keeps
        /// raising Click while it is held, so the command repeats too.
        /// </summary>
        public static readonly DependencyProperty UpCommandProperty =
            DependencyProperty.Register(nameof(UpCommand), typeof(ICommand), typeof(SpinDatePicker));

        public static readonly DependencyProperty DownCommandProperty =
            DependencyProperty.Register(nameof(DownCommand), typeof(ICommand), typeof(SpinDatePicker));

        /// <summary>
        /// No default is given, so an unset Date is default(DateTime) and the box shows 00:00.
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register(nameof(Date), typeof(DateTime), typeof(SpinDatePicker), new PropertyMetadata(OnChangedDate));

        public static readonly DependencyProperty IsTimeInputReadOnlyProperty =
            DependencyProperty.Register(nameof(IsTimeInputReadOnly), typeof(bool), typeof(SpinDatePicker), new PropertyMetadata(OnChangedIsTimeInputReadOnly));

        static SpinDatePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinDatePicker), new FrameworkPropertyMetadata(typeof(SpinDatePicker)));
        }

        public SpinDatePicker()
        {
            Loaded += SpinDatePicker_Loaded;
        }

        public ICommand UpCommand
        {
            get
            {
                return (ICommand)GetValue(UpCommandProperty);
            }
            set
            {
                SetValue(UpCommandProperty, value);
            }
        }

        public ICommand DownCommand
        {
            get
            {
                return (ICommand)GetValue(DownCommandProperty);
            }
            set
            {
                SetValue(DownCommandProperty, value);
            }
        }

        /// <summary>
        /// Keeps the text box in step with Date by rewriting it as 24-hour HH:mm, for example
        /// 14:05. Before the template is applied _input is null and nothing happens; the Loaded
        /// handler writes the text instead.
        /// </summary>
        private static void OnChangedDate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpinDatePicker spinDatePicker = d as SpinDatePicker;
            if (e.NewValue != null)
            {
                if (spinDatePicker._input != null)
                    spinDatePicker._input.Text = ((DateTime)e.NewValue).ToString("HH:mm");
            }
            else
            {
                if (spinDatePicker._input != null)
                    spinDatePicker._input.Text = null;
            }
        }

        public DateTime Date
        {
            get
            {
                return (DateTime)GetValue(DateProperty);
            }
            set
            {
                SetValue(DateProperty, value);
            }
        }

        private static void OnChangedIsTimeInputReadOnly(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as SpinDatePicker) is { } spinDatePicker)
            {
                // This sets IsReadOnly when the value changes, as the Loaded handler does, so the
                // two paths lock the input the same way.
                if (spinDatePicker._input != null)
                    spinDatePicker._input.IsReadOnly = (e.NewValue as bool?).GetValueOrDefault(false);
            }
        }

        public bool IsTimeInputReadOnly
        {
            get
            {
                return (bool)GetValue(IsTimeInputReadOnlyProperty);
            }
            set
            {
                SetValue(IsTimeInputReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Template parts cached by OnApplyTemplate; each is null when the template lacks it.
        /// </summary>
        RepeatButton _upButton;
        RepeatButton _downButton;
        TextBox _input;

        /// <summary>
        /// Matches any character other than a digit, '.' or '-'; used to reject typed text.
        /// </summary>
        readonly Regex _regexNumeric = new Regex("[^0-9.-]+");
        /// <summary>
        /// Accepts H:mm or HH:mm with hours 0–23 and minutes 00–59. For example, 7:05 and 23:59
        /// pass, while 24:00 and 7:5 fail.
        /// </summary>
        readonly Regex _regexTime = new Regex(@"^(?:[01]?[0-9]|2[0-3]):[0-5][0-9]$");

        /// <summary>
        /// Only caches parts. Handlers are hooked in the Loaded handler, so parts from a template
        /// applied after Loaded stay unhooked until the next Loaded.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _upButton = GetTemplateChild("PART_UpArrow") as RepeatButton;
            _downButton = GetTemplateChild("PART_DownArrow") as RepeatButton;
            _input = GetTemplateChild("PART_Input") as TextBox;
        }

        /// <summary>
        /// Handlers are attached on Loaded rather than in OnApplyTemplate, so the template parts
        /// must already exist at that point; a second Loaded does not add the handlers twice.
        /// </summary>
        private void SpinDatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (_upButton != null)
            {
                _upButton.Click -= UpButtonClick;
                _upButton.Click += UpButtonClick;
            }

            if (_downButton != null)
            {
                _downButton.Click -= DownButtonClick;
                _downButton.Click += DownButtonClick;
            }

            if (_input != null)
            {
                _input.Text = Date.ToString("HH:mm");
                _input.LostKeyboardFocus -= Input_LostKeyboardFocus;
                _input.LostKeyboardFocus += Input_LostKeyboardFocus;
                _input.PreviewTextInput -= Input_PreviewTextInput;
                _input.PreviewTextInput += Input_PreviewTextInput;
                _input.IsReadOnly = IsTimeInputReadOnly;
            }
        }

        /// <summary>
        /// Blocks a typed string that contains any character outside digits, '.' and '-', except a
        /// lone colon. So '7', '-' and ':' go through, but 'a' or '1:' is stopped.
        /// </summary>
        private void Input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !(e.Text == ":") && _regexNumeric.IsMatch(e.Text);
        }

        /// <summary>
        /// Example: text 7:05 splits into 7 and 5, giving the same day at 07:05:00. Setting Date
        /// then runs OnChangedDate, which rewrites the box as 07:05. Text such as 25:00 fails the
        /// regex and is replaced by the current Date as HH:mm.
        /// </summary>
        private void Input_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_regexTime.IsMatch(_input.Text))
            {
                string[] sp = _input.Text.Split(':');
                Date = new DateTime(Date.Year, Date.Month, Date.Day, int.Parse(sp[0]), int.Parse(sp[1]), 0);
            }
            else
            {
                _input.Text = Date.ToString("HH:mm");
            }
        }

        /// <summary>
        /// Carries no date logic; with no command bound, the click does nothing.
        /// </summary>
        private void DownButtonClick(object sender, RoutedEventArgs e)
        {
            DownCommand?.Execute(null);
        }

        private void UpButtonClick(object sender, RoutedEventArgs e)
        {
            UpCommand?.Execute(null);
        }
    }
}
