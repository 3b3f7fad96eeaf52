using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SydeLix.MultiFamily.Windows
{
    /// <summary>
    /// LoadingWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoadingWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; this window has no logic of its own.
        /// </summary>
        public LoadingWindow()
        {
            InitializeComponent();
        }
    }
}
