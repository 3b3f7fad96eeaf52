using SydeLix.MultiFamily.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Windows
{
    public partial class DialogWindow
    {
        public DialogWindow(BaseDialogViewModel viewModel, bool maximize = false, bool minimize = false)
        {
            InitializeComponent();
            systemTitle.buttonMaximize.Visibility = maximize ? Visibility.Visible : Visibility.Collapsed;
            systemTitle.buttonMinimize.Visibility = minimize ? Visibility.Visible : Visibility.Collapsed;
            // The content is rendered from this view model, so it must be a BaseDialogViewModel.
            // OnClosed casts it back.
            DataContext = viewModel;
            viewModel.RequestClose += (s, e) =>
            {
                // Setting DialogResult is valid only while the window is shown through ShowDialog.
                DialogResult = viewModel.DialogResult;
                this.Close();
            };
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        /// <summary>
        /// The window owns the view model and disposes it on close.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            ((BaseDialogViewModel)DataContext).Dispose();
            base.OnClosed(e);
        }
    }
}
