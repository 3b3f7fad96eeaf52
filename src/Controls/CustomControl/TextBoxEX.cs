/*
 * TextBox extended with a placeholder text block, a clear button and input rules. OnApplyTemplate
 * caches the PART_Guid and PART_DeleteBtn parts. UpdateUI shows the placeholder and hides the
 * clear button while the text is blank, and swaps them otherwise. Enter runs EnterKeyCommand.
 * IsNumeric filters typing and paste and clears any text with a non-digit; LimitLength truncates;
 * IsNonSpecial strips listed punctuation and non-ASCII symbols. The Loaded and Unloaded handlers
 * add and remove the paste handler.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// Both named parts are optional; UpdateUI and the click hooks check each one for null.
    /// </summary>
    [TemplatePart(Name = "PART_DeleteBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Guid", Type = typeof(TextBlock))]
    public class TextBoxEX : TextBox
    {
        /// <summary>
        /// Stored for the template; this class itself never reads it.
        /// </summary>
        public static DependencyProperty GuidTextProperty = DependencyProperty.Register(nameof(GuidText), typeof(string), typeof(TextBoxEX));
        /// <summary>
        /// When true, typing, paste and text changes are all limited to characters for which
        /// char.IsDigit holds, which includes non-ASCII decimal digits.
        /// </summary>
        public static DependencyProperty IsNumericProperty = DependencyProperty.Register(nameof(IsNumeric), typeof(bool), typeof(TextBoxEX));
        public static readonly DependencyProperty EnterKeyCommandProperty = DependencyProperty.Register(nameof(EnterKeyCommand), typeof(ICommand), typeof(TextBoxEX));
        /// <summary>
        /// Zero, the default, or any negative value means no limit.
        /// </summary>
        public static DependencyProperty LimitLengthProperty = DependencyProperty.Register(nameof(LimitLength), typeof(int), typeof(TextBoxEX));
        /// <summary>
        /// When true, OnTextChanged strips a fixed list of ASCII punctuation and any non-ASCII
        /// character that is not a letter or digit.
        /// </summary>
        public static DependencyProperty IsNonSpecialProperty = DependencyProperty.Register(nameof(IsNonSpecial), typeof(bool), typeof(TextBoxEX));

        static TextBoxEX()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxEX), new FrameworkPropertyMetadata(typeof(TextBoxEX)));
        }

        public TextBoxEX()
        {
            Loaded += TextBoxEX_Loaded;
            Unloaded += TextBoxEX_Unloaded;
        }

        public string GuidText
        {
            get
            {
                return GetValue(GuidTextProperty) as string;
            }
            set
            {
                SetValue(GuidTextProperty, value);
            }
        }

        public bool IsNumeric
        {
            get
            {
                return (bool)GetValue(IsNumericProperty);
            }
            set
            {
                SetValue(IsNumericProperty, value);
            }
        }

        public ICommand EnterKeyCommand
        {
            get
            {
                return (ICommand)GetValue(EnterKeyCommandProperty);
            }
            set
            {
                SetValue(EnterKeyCommandProperty, value);
            }
        }
        public int LimitLength
        {
            get
            {
                return (int)GetValue(LimitLengthProperty);
            }
            set
            {
                SetValue(LimitLengthProperty, value);
            }
        }
        public bool IsNonSpecial
        {
            get
            {
                return (bool)GetValue(IsNonSpecialProperty);
            }
            set
            {
                SetValue(IsNonSpecialProperty, value);
            }
        }

        Button _deleteButton;
        TextBlock _guidText;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _deleteButton = GetTemplateChild("PART_DeleteBtn") as Button;
            _guidText = GetTemplateChild("PART_Guid") as TextBlock;

            UpdateUI();

            if (_deleteButton != null)
            {
                _deleteButton.Click -= _deleteButton_Click;
                _deleteButton.Click += _deleteButton_Click;
            }
        }

        /// <summary>
        /// The command runs before base handling, and the key is not marked handled, so the TextBox
        /// still processes Return as usual.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return && EnterKeyCommand != null)
                EnterKeyCommand.Execute(null);

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Marks the input handled, so it is not inserted, as soon as one character fails
        /// char.IsDigit.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (IsNumeric)
            {
                string str = e.Text;
                for (int i = 0; i < str.Length; i++)
                {
                    if (!char.IsDigit(str[i]))
                    {
                        e.Handled = true;
                        break;
                    }
                }
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// The rules run in a fixed order on the new text: placeholder update, numeric check,
        /// length cap, then special-character removal. An assignment that changes Text raises
        /// TextChanged again, so this method re-enters with the changed text.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            UpdateUI();

            if (IsNumeric)
            {
                if (!string.IsNullOrEmpty(Text))
                {
                    bool isNumeric = true;
                    string str = Text;
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (!char.IsDigit(str[i]))
                        {
                            isNumeric = false;
                            break;
                        }
                    }
                    // A single non-digit discards the whole text: for example, '12a' becomes
                    // empty, not '12'.
                    if (!isNumeric)
                    {
                        Text = string.Empty;
                    }
                }
            }

            // With LimitLength 5, '123456' becomes '12345'; at exactly 5 characters the substring
            // is unchanged. The caret index is saved and put back so that the truncation does not
            // reset it.
            if ((LimitLength > 0) && (Text.Length >= LimitLength))
            {
               
                var caretIndex = CaretIndex;
                Text = Text.Substring(0, LimitLength);
                CaretIndex = caretIndex;
            }

            if ((IsNonSpecial))
            {
                // Example: 'a#b-c€' loses '#' here, giving 'ab-c€'; '-' is not in the list and
                // stays.
                Text = Regex.Replace(Text, "[~!@\\#$%^&*\\=+|\\\\/:;?\"<>_`']", "", RegexOptions.Singleline);

                // Next, every non-letter-or-digit character above 127 is removed, so the '€' goes
                // and 'ab-c' remains. ASCII punctuation outside the list, such as '-' or a space,
                // is kept. The caret is then moved to the end.
                foreach (var uChar in Text.Where<char>(c =>
                {return !char.IsLetterOrDigit(c); }
                ))
                {
                    if (uChar < 0 || uChar > 127)
                        Text=Text.Replace(uChar.ToString(), "");
                }

                CaretIndex = Text.Length;

            }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// UpdateUI here covers text set before the control was loaded; the pasting handler added
        /// here is removed in the Unloaded handler.
        /// </summary>
        private void TextBoxEX_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();

            if (_deleteButton != null)
                _deleteButton.Click += _deleteButton_Click;

            DataObject.AddPastingHandler(this, OnPaste);
        }

        private void _deleteButton_Click(object sender, RoutedEventArgs e)
        {
            Text = string.Empty;
        }

        private void TextBoxEX_Unloaded(object sender, RoutedEventArgs e)
        {
            // The Loaded and Unloaded handlers stay, so a control that is loaded again gets the
            // paste handler and the clear-button hook back.
            if (_deleteButton != null)
                _deleteButton.Click -= _deleteButton_Click;

            DataObject.RemovePastingHandler(this, OnPaste);
        }

        /// <summary>
        /// Cancels the whole paste when the text contains any non-digit. Only Unicode text, or data
        /// convertible to it, is checked.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if ((IsNumeric) && e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                string str = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

                for (int i = 0; i < str.Length; i++)
                {
                    if (!char.IsDigit(str[i]))
                    {
                        e.CancelCommand();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when PART_Guid is missing, so the clear button's visibility is then left to
        /// the template. Blank includes whitespace only: '  ' shows the placeholder and hides the
        /// clear button.
        /// </summary>
        private void UpdateUI()
        {
            if (_guidText != null)
            {
                if (string.IsNullOrWhiteSpace(this.Text))
                {
                    if (_guidText != null)
                        _guidText.Visibility = Visibility.Visible;

                    if (_deleteButton != null)
                        _deleteButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (_guidText != null)
                        _guidText.Visibility = Visibility.Collapsed;

                    if (_deleteButton != null)
                        _deleteButton.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
