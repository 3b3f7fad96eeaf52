/*
 * Hosts a BaseDialogViewModel in a window owned by the main window. Constructor flags set which
 * title buttons show and the view's vertical alignment. When the view model raises RequestClose,
 * its DialogResult is copied onto the window and the window closes. Closing disposes the view
 * model. With withDim, PopupManager's IsShowPopup is set once the window source exists and cleared
 * on close.
 */
using SydeLix.MultiFamily.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace SydeLix.MultiFamily.Windows
{
    public partial class DialogWindow
    {
        /// <summary>
        /// vCenter centres the view vertically in the window (else it sits at the top); withDim
        /// dims the main window while this one is open; withClose shows the title's close button.
        /// </summary>
        public DialogWindow(BaseDialogViewModel viewModel, bool maximize = false, bool minimize = false, bool vCenter = true, bool withDim = true, bool withClose = true)
        {
            InitializeComponent();
            // Application.Current.MainWindow must already exist when a dialog is built, since it
            // becomes the Owner.
            Owner = Application.Current.MainWindow;
            systemTitle.buttonMaximize.Visibility = maximize ? Visibility.Visible : Visibility.Collapsed;
            systemTitle.buttonMinimize.Visibility = minimize ? Visibility.Visible : Visibility.Collapsed;
            systemTitle.buttonClose.Visibility = withClose ? Visibility.Visible : Visibility.Collapsed;
            content.VerticalAlignment = vCenter ? VerticalAlignment.Center : VerticalAlignment.Top;
            _withDim = withDim;
            DataContext = viewModel;
            viewModel.RequestClose += (s, e) =>
            {
                // WPF allows DialogResult to be set only on a window opened with ShowDialog;
                // setting it throws InvalidOperationException otherwise.
                DialogResult = viewModel.DialogResult;
                this.Close();
            };
        }

        private readonly bool _withDim;

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The dim starts here rather than in the constructor, so it is switched on only once
            // the window actually gets a handle.
            if (_withDim) Commons.PopupManager.Instance.IsShowPopup = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        protected override void OnClosed(System.EventArgs e)
        {
            ((BaseDialogViewModel)DataContext).Dispose();
            // Cleared after the view model is disposed, and only if this window set it.
            if (_withDim) Commons.PopupManager.Instance.IsShowPopup = false;
            base.OnClosed(e);
        }
    }
}
