/*
 * Shows a string as list items, one per character, adding a blank gap item in 8- and 6-character
 * values and showing dashes when the string is empty. Both the Text change callback and the Loaded
 * handler rebuild the list through UpdateText; Loaded covers a Text that was never set and so
 * never fired the callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Controls
{
    /// <summary>
    /// SplitTextBlock.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SplitTextBlock : UserControl
    {
        public SplitTextBlock()
        {
            InitializeComponent();
            Loaded += SplitTextBlock_Loaded;
        }

        private void SplitTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateText(Text);
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SplitTextBlock), new PropertyMetadata(new PropertyChangedCallback(OnChangedText)));

        public string Text { get => GetValue(TextProperty) as string; set => SetValue(TextProperty, value); }

        /// <summary>
        /// Only sets how many "-" placeholders appear while Text is empty; changing it does not
        /// rebuild the list.
        /// </summary>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(int), typeof(SplitTextBlock), new PropertyMetadata(4));

        public int Length { get => (int)GetValue(LengthProperty); set => SetValue(LengthProperty, value); }


        private static void OnChangedText(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SplitTextBlock).UpdateText(e.NewValue);
        }

        private void UpdateText(object newValue)
        {
            // Clearing first makes each call replace the items rather than add to them.
            list.Items.Clear();
            if (newValue == null || string.IsNullOrWhiteSpace(newValue.ToString()))
            {
                for (int i = 0; i < Length; i++)
                {
                    list.Items.Add("-");
                }
            }
            else
            {
                var chars = newValue.ToString().ToCharArray();
                var length = chars.Length;
                // Eight characters split four and four, e.g. "ABCD1234" gives A, B, C, D, a
                // two-space item, then 1, 2, 3, 4.
                if(length == 8)     // code
                {
                    for(int i = 0; i < chars.Length; i++)
                    {
                        list.Items.Add(chars[i].ToString());
                        if(i == 3)
                        {
                            list.Items.Add("  ");
                        }
                    }
                }
                else if(length == 6)
                {
                    for (int i = 0; i < chars.Length; i++)
                    {
                        list.Items.Add(chars[i].ToString());
                        if (i == 2)
                        {
                            list.Items.Add("  ");
                        }
                    }
                }
                else
                {
                    // Any other length gets one item per character with no gap.
                    foreach (var c in chars)
                    {
                        list.Items.Add(c.ToString());
                    }
                }
            }
        }
    }
}
