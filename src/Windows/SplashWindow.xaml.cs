/*
 * Shows a splash window that, once loaded, waits one second and then closes itself through a
 * two-pass close. The first Closing is cancelled: it raises CloseCompleted, stops the loading
 * storyboard and plays the close storyboard. When that storyboard completes, a flag is set and
 * Close runs again, and this time the close goes through. The detail and update buttons both open
 * Global.UrlUpdate.
 */
using SydeLix.MultiFamily.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Windows
{
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
            Loaded += SplashWindow_Loaded;
            Closing += SplashWindow_Closing;
        }

        /// <summary>
        /// Stays false until the close storyboard finishes. While it is false, each Closing is
        /// cancelled and the close sequence starts again.
        /// </summary>
        private bool _isCompletedCloseAni = false;

        public event Action CloseCompleted;

        private void SplashWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_isCompletedCloseAni)
            {
                e.Cancel = true;
                // Subscribers hear CloseCompleted when closing begins, before the close animation
                // plays.
                if (this.CloseCompleted != null)
                    this.CloseCompleted();
                (this.FindResource("Storyboard_loading") as System.Windows.Media.Animation.Storyboard).Stop();
                System.Windows.Media.Animation.Storyboard sbClose = (System.Windows.Media.Animation.Storyboard)this.FindResource("Storyboard_Close");
                sbClose.Completed += (arg1, arg2) =>
                {
                    // Set before Close so the second Closing skips this branch and lets the window
                    // close.
                    _isCompletedCloseAni = true;

                    //關閉畫面
                    try
                    {
                        Close();
                    }
                    catch (Exception)
                    {
                    }
                };
                sbClose.Begin();
            }
        }

        private void SplashWindow_Loaded(object sender, RoutedEventArgs e)
        {
            systemTitle.buttonMaximize.Visibility = Visibility.Collapsed;

            // Despite its name, CheckVersion only waits and then starts the close sequence.
            CheckVersion();
        }

        private async void CheckVersion()
        {
            // Keeps the splash on screen for one second before closing.
            await Task.Delay(1000);
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        /// <summary>
        /// Process.Start hands the URL in Global.UrlUpdate to the system's default handler.
        /// </summary>
        private void Detail_Click(object sender, RoutedEventArgs e) => System.Diagnostics.Process.Start(Global.UrlUpdate);

        private void Update_Click(object sender, RoutedEventArgs e) => System.Diagnostics.Process.Start(Global.UrlUpdate);

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
