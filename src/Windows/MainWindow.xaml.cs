/*
 * Applies the tray icon and auto-run settings when constructed. When the NotifyIcon setting is on,
 * closing the window hides it instead.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Windows
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            WindowsHelper.SetupNotifyIcon(Properties.Settings.Default.NotifyIcon);
            WindowsHelper.SetupAutoRun(Properties.Settings.Default.AutoRun);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With the tray icon setting off, the close proceeds normally.
            if (!Properties.Settings.Default.NotifyIcon)
                return;

            try
            {
                Hide();
                // Cancelling the close keeps this window instance alive while it is hidden.
                e.Cancel = true;
            }
            catch (Exception) { }
        }
    }
}
