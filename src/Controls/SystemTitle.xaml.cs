/*
 * Code-behind for a title-bar control whose command bindings close the window that hosts it,
 * toggle it between maximized and restored, or minimize it. Each handler looks up the host window
 * with Window.GetWindow when it runs, and the CanExecute handler enables every bound command.
 */
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Controls.CustomControl;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Controls
{
    /// <summary>
    /// SystemTitle.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SystemTitle : UserControl
    {
        public SystemTitle()
        {
            InitializeComponent();
        }


        private void CommandBinding_CanExcute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, so none of the bound commands is ever disabled.
            e.CanExecute = true;
        }

        private void CommandBinding_Close(object sender, ExecutedRoutedEventArgs e)
        {
            // Window.GetWindow returns the window that contains this control, so the commands act
            // on whichever window hosts the title bar.
            var window = Window.GetWindow(this);
            window.Close();
        }

        private void CommandBinding_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            var window = Window.GetWindow(this);

            // Acts as a toggle: a maximized window is restored, and a window in any other state is
            // maximized.
            if (window.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(window);
            }
            else
            {
                SystemCommands.MaximizeWindow(window);
            }
        }

        private void CommandBinding_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            SystemCommands.MinimizeWindow(window);
        }
    }
}
