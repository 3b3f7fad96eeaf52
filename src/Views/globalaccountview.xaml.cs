using System.Windows.Controls;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// GlobalAccountView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GlobalAccountView : UserControl
    {
        public GlobalAccountView()
        {
            InitializeComponent();
        }

        // A PasswordBox's text can't be bound, so each change is put in its Tag, which is bound
        // two-way to the view model's property.
        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            box.Tag = box.Password;
        }

        // PasswordBox 스크롤뷰 스크롤시 PasswordBox가 포커스를 잡는 상황 이슈로 인해
        // PasswordBox에 PreviewMouseWheel 이벤트를 임시 방편으로 막아둠
        // 이벤트와 관련 없는 핸들이 호출
        private void PasswordBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the original handled stops the PasswordBox from consuming the wheel and
            // taking focus while the user scrolls.
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            // Re-raise the same wheel delta on the outer ScrollViewer so the page still scrolls
            // over the box.
            root_scroll.RaiseEvent(eventArg);
        }
    }
}
