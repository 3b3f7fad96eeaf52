/*
 * Code-behind for a status user control that only loads its XAML layout in the constructor and
 * adds no logic of its own.
 */
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Controls.CustomControl;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Views;
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Controls
{
    /// <summary>
    /// SystemStatus.xaml에 대한 상호 작용 논리
    /// </summary>


    public partial class SystemStatus : UserControl
    {
    
        public SystemStatus()
        {
            InitializeComponent();
        }
    }

}
