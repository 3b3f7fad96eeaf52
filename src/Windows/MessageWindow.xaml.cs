/*
 * Shows a modal message box whose title, message, colour scheme and button set come from the
 * constructor arguments. The parameterised constructor only stores these values. The Loaded
 * handler then copies them into the XAML controls, so changing the fields after loading has no
 * visible effect. Each button closes the window and reports the choice through DialogResult:
 * delete and OK give true, close and cancel give false. Callers read that choice from the bool?
 * returned by ShowDialog.
 */
using System.Windows;
using System.Windows.Input;
using Serilog;

namespace SydeLix.MultiFamily.Windows
{
    /// <summary>
    /// MessageWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageWindow
    {
        private Enums.PopupType _popupType;
        private Enums.PopupBoxButton _boxButton;
        private string _title = string.Empty;
        private string _message = string.Empty;


        public MessageWindow()
        {
            InitializeComponent();
            Loaded += MessageWindow_Loaded;
        }
        
        /// <summary>
        /// Chains to the parameterless constructor first, so InitializeComponent and the Loaded
        /// hook run before these fields are stored; Owner stays null when there is no current
        /// Application.
        /// </summary>
        public MessageWindow(string title, string message, Enums.PopupType popupType, Enums.PopupBoxButton boxButton) : this()
        {
            Owner = Application.Current?.MainWindow;
            _popupType = popupType;
            _boxButton = boxButton;
            _title = title;
            _message = message;
        }

        /// <summary>
        /// The fields are filled after InitializeComponent returns, so this handler is where they
        /// first reach the controls.
        /// </summary>
        private void MessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TbkTitle.Text = _title;

            // Without a title the message margin is removed so no empty gap is left above the
            // message.
            if (string.IsNullOrWhiteSpace(_title))
            {
                Message.Margin = new Thickness(0);
            }

            Message.Text = _message;

            // Only WARN changes the look, replacing the header text with the Warn resource and
            // painting both header and title orange; INFO and CUSTOM keep the XAML defaults.
            switch (_popupType)
            {
                case Enums.PopupType.WARN:
                    WinTitle.Text = Properties.Resources.Warn;
                    WinTitle.Foreground = new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                            "#ff6600"));
                    TbkTitle.Foreground = new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                            "#ff6600"));
                    break;
                case Enums.PopupType.INFO:
                    break;
                case Enums.PopupType.CUSTOM:
                    break;
            }

            // Each value shows at most one of the close button, the cancel/delete panel and the
            // cancel/OK panel; NONE hides all three, and a value not listed leaves the XAML
            // visibility as it is.
            switch (_boxButton)
            {
                case Enums.PopupBoxButton.NONE:
                    pnlOk.Visibility = Visibility.Collapsed;
                    pnlDel.Visibility = Visibility.Collapsed;
                    BtnClose.Visibility = Visibility.Collapsed;
                    break;
                case Enums.PopupBoxButton.CLOSE:
                    pnlOk.Visibility = Visibility.Collapsed;
                    pnlDel.Visibility = Visibility.Collapsed;
                    BtnClose.Visibility = Visibility.Visible;
                    break;
                case Enums.PopupBoxButton.CANCEL_DELETE:
                    pnlOk.Visibility = Visibility.Collapsed;
                    pnlDel.Visibility = Visibility.Visible;
                    BtnClose.Visibility = Visibility.Collapsed;
                    break;
                case Enums.PopupBoxButton.CANCEL_OK:
                    pnlOk.Visibility = Visibility.Visible;
                    pnlDel.Visibility = Visibility.Collapsed;
                    BtnClose.Visibility = Visibility.Collapsed;
                    break;
            }
            
            
            // 메시지와 타이틀이 공백일 경우 삭제
            if (string.IsNullOrWhiteSpace(Message.Text))
            {
                Message.Visibility = Visibility.Collapsed;
            }

            if (string.IsNullOrWhiteSpace(TbkTitle.Text))
            {
                TbkTitle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// DragMove requires the left mouse button to be down, which this MouseLeftButtonDown
        /// handler guarantees.
        /// </summary>
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Setting DialogResult is only allowed when the window was opened with ShowDialog; after a
        /// plain Show, WPF throws InvalidOperationException here and in the other button handlers.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            // Confirming a delete counts as a positive answer, the same as OK.
            DialogResult = true;
            Close();
        }
        

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
