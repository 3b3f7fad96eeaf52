/*
 * Code-behind for a title user control: the constructor loads its XAML, and the only handler marks
 * left-button presses on a StackPanel as handled.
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
    /// MainTitle.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainTitle : UserControl
    {
        public MainTitle()
        {
            InitializeComponent();
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from routing any further up to ancestor elements.
            e.Handled = true;
        }
    }
}
