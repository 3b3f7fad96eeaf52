/*
 * ListBox with previous and next template buttons that step SelectedIndex by one and scroll the
 * new item into view, stopping at either end. OnApplyTemplate finds the buttons, and Loaded
 * attaches their Click handlers, detaching them first so repeated Loaded events leave one handler
 * each.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// ListBox を左右にスライドするコントロール
    /// </summary>
    [TemplatePart(Name = "PART_BtnPre", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BtnNext", Type = typeof(Button))]
    public class SlideListBox : ListBox
    {
        private Button preBtn;
        private Button NextBtn;
        static SlideListBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SlideListBox), new FrameworkPropertyMetadata(typeof(SlideListBox)));
        }

        public SlideListBox()
        {
            this.Loaded += SlideListBox_Loaded;
        }

        private void SlideListBox_Loaded(object sender, RoutedEventArgs e)
        {
            preBtn.Click -= PreBtn_Click;
            NextBtn.Click -= NextBtn_Click;
            preBtn.Click += PreBtn_Click;
            NextBtn.Click += NextBtn_Click;
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // With 5 items, index 4 is the last, so Next does nothing there; with no selection,
            // index -1 steps to 0.
            if (this.SelectedIndex >= this.Items.Count - 1)
            {
                return;
            }
            this.SelectedIndex++;
            this.ScrollIntoView(this.SelectedItem);
        }

        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            // At index 0, or with no selection (-1), Previous does nothing.
            if (this.SelectedIndex <= 0)
            {
                return;
            }
            this.SelectedIndex--;
            this.ScrollIntoView(this.SelectedItem);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This runs before Loaded, which uses these fields.
            preBtn = GetTemplateChild("PART_BtnPre") as Button;
            NextBtn = GetTemplateChild("PART_BtnNext") as Button;
        }
    }
}
