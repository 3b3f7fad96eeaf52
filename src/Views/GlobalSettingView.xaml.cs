/*
 * Code-behind for a settings control whose only working handler shows a warning popup when the
 * text block named LocalServerSetting is clicked three times in a row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SydeLix.MultiFamily.Commons;
using static Enums;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// GlobalSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GlobalSettingView : UserControl
    {
        public GlobalSettingView()
        {
            InitializeComponent();
        }

        private void OnMouseButtonEvent(object sender, MouseButtonEventArgs e)
        {

        }

        private void _OnMouseButtonEvent(object sender, MouseButtonEventArgs e)
        {
            // Only the text block with this exact name reacts; the handler treats the sender as a
            // TextBlock.
            if ((sender as TextBlock).Name == "LocalServerSetting")
            {
                // ClickCount counts rapid successive clicks, so the popup appears on the third
                // click of a burst, not on the first or second.
                if (e.ClickCount == 3)
                {
                    // The popup text is the event arguments' string form, shown as a warning with
                    // only a close button.
                    PopupManager.Instance.ShowMessage(e.ToString(), null, PopupType.WARN, PopupBoxButton.CLOSE);
                }
            }
        }
    }
}
