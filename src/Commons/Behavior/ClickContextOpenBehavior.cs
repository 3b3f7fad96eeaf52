/*
 * Lets a left mouse click open a control's context menu. The click handler is hooked while the
 * control is loaded and unhooked when it unloads, so a control taken out of the visual tree stops
 * reacting. On a click it anchors the menu to the control and opens it, and it does nothing if the
 * control has no context menu.
 */
namespace SydeLix.MultiFamily.Commons.Behavior
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    /// <summary>
    /// Context Menu를 왼쪽 클릭으로 열 수 있게 해주는 BEHAVIOR
    /// </summary>
    public class ClickContextOpenBehavior : Behavior<Control>
    {
        #region Behavior 동작 메서드들..
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.Loaded += this.AssociatedObject_Loaded;
            base.AssociatedObject.Unloaded += this.AssociatedObject_Unloaded;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
            base.OnDetaching();
        }
        #endregion

        #region UI 이벤트들..
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            base.AssociatedObject.PreviewMouseLeftButtonUp -= AssociatedObject_PreviewMouseLeftButtonUp;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            base.AssociatedObject.PreviewMouseLeftButtonUp += AssociatedObject_PreviewMouseLeftButtonUp;
        }

        private void AssociatedObject_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (base.AssociatedObject.ContextMenu != null)
            {
                // Anchors the menu to this control before opening it, so the menu is placed
                // relative to the control.
                base.AssociatedObject.ContextMenu.PlacementTarget = base.AssociatedObject;
                base.AssociatedObject.ContextMenu.IsOpen = true;
            }
        }
        #endregion
    }
}
