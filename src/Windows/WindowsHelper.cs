/*
 * Collects desktop helpers for the WPF app: centring a window on the primary screen, a system-tray
 * icon built with Windows Forms, and a per-user autostart entry in the registry. The tray icon
 * lives in one static field so that a later call with false can dispose it. Its double-click and
 * its Open menu item both restore Application.Current.MainWindow, while Exit shuts the application
 * down. Autostart stores the running executable's path under the assembly name in the current
 * user's Run key.
 */
using System;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;

namespace SydeLix.MultiFamily.Windows
{
    static class WindowsHelper
    {
        public static void CenterWindow(Window window)
        {
            // Manual placement stops WPF from overriding Left and Top; the math needs explicit
            // Width and Height. For a 1920-wide screen and an 800-wide window, Left = (1920 - 800)
            // / 2 = 560.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = (SystemParameters.PrimaryScreenWidth - window.Width) / 2;
            window.Top = (SystemParameters.PrimaryScreenHeight - window.Height) / 2;
        }

        private static System.Windows.Forms.NotifyIcon _sNotifyIcon;
        public static void SetupNotifyIcon(bool enable)
        {
            if (enable)
            {
                var notifyicon = new System.Windows.Forms.NotifyIcon()
                {
                    Icon = Properties.Resources.IconOval,
                    Visible = true,
                    Text = Properties.Resources.AppTitle
                };

                notifyicon.DoubleClick += (se, ev) =>
                {
                    var window = Application.Current.MainWindow;
                    if (window == null)
                    {
                        return;
                    }

                    // Show brings back a hidden window and Normal undoes minimising, so both steps
                    // are needed to restore it from the tray.
                    window.Show();
                    window.WindowState = WindowState.Normal;
                };
                
                notifyicon.ContextMenu = SetupContextMenu(notifyicon);
                
                _sNotifyIcon= notifyicon;
            }
            else
            {
                _sNotifyIcon?.Dispose();
                _sNotifyIcon = null;
            }
        }

        private static System.Windows.Forms.ContextMenu SetupContextMenu(System.Windows.Forms.NotifyIcon ni)
        {
            var menuOpen = new System.Windows.Forms.MenuItem()
            {
                Text = Properties.Resources.ApplicationOpen,
            };

            menuOpen.Click += (se, ev) =>
            {
                var window = Application.Current.MainWindow;
                if (window == null)
                {
                    return;
                }

                window.Show();
                window.WindowState = WindowState.Normal;
            };


            var menuExit = new System.Windows.Forms.MenuItem()
            {
                Text = Properties.Resources.ApplicationExit,
            };
            menuExit.Click += (se, ev) =>
            {
                // The icon is disposed after shutdown is requested so that it is removed from the
                // notification area.
                System.Windows.Application.Current.Shutdown();
                ni.Dispose();
            };

            var result = new System.Windows.Forms.ContextMenu()
            {
                MenuItems =
                {
                    menuOpen,
                    menuExit
                }
            };

            return result;
        }

        public static void SetupAutoRun(bool autoRun)
        {
            var name = Assembly.GetExecutingAssembly().GetName().Name;

            // Opened writable; if the Run key cannot be found, nothing is changed.
            var pKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (pKey == null)
            {
                return;
            }

            if (autoRun)
            {
                var fname = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

                // GetValue returns the empty-string default when no entry exists, so a missing or
                // outdated path is written and an identical one is left alone.
                if (!pKey.GetValue(name, "").Equals(fname))
                {
                    pKey.SetValue(name, fname);
                }
            }
            else
            {
                // Passing false makes a missing value a no-op instead of an exception.
                pKey.DeleteValue(name, false);
            }
        }
    }
}
