/*
 * Keeps an element shown for at least half a second after a show request, then hides it. Setting
 * IsVisble to true shows the element and starts a 500 ms DispatcherTimer, and the timer tick hides
 * it. A false that arrives while the timer runs is ignored, so short pulses still stay visible for
 * the full interval. IsReverse swaps the two Visibility values, collapsing on show and revealing
 * on hide.
 */
namespace SydeLix.MultiFamily.Commons.Behavior
{
    using System;
    using System.Windows;
    using System.Windows.Interactivity;
    using System.Windows.Threading;

    /// <summary>
    /// Lazy를 이용한 방식으로 UI를 Visibility 할 경우 처리
    /// </summary>
    public class LazyVisibleBehavior : Behavior<UIElement>
    {
        #region  바인딩할 요소들..
        // DependencyProperty Name
        public static readonly DependencyProperty IsVisbleProperty = DependencyProperty.Register("IsVisble", typeof(bool), typeof(LazyVisibleBehavior), new PropertyMetadata(OnChangedIsVisble));
        private static void OnChangedIsVisble(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LazyVisibleBehavior).Visible((bool)e.NewValue);
        }
        public bool IsVisble
        {
            get { return (bool)GetValue(IsVisbleProperty); }
            set { SetValue(IsVisbleProperty, value); }
        }


        public static readonly DependencyProperty IsReverseProperty = DependencyProperty.Register("IsReverse", typeof(bool), typeof(LazyVisibleBehavior));
        public bool IsReverse
        {
            get { return (bool)GetValue(IsReverseProperty); }
            set { SetValue(IsReverseProperty, value); }
        }
        #endregion

        private bool _isRunning = false;
        private DispatcherTimer _timer;

        private void Visible(bool newValue)
        {
            if (newValue)
            {
                // Created on first use and reused afterwards, so only one Tick handler is ever
                // attached.
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Interval = TimeSpan.FromMilliseconds(500);
                    _timer.Tick += new EventHandler(_timer_Tick);
                }

                // Restarting pushes the hide back by a full interval. For example, true at 0 ms,
                // then false at 100 ms (ignored), then true again at 300 ms restarts the timer,
                // and the element hides at 800 ms.
                if (this._isRunning)
                {
                    _timer.Stop();
                    _timer.Start();
                }
                else
                {
                    _isRunning = true;
                    base.AssociatedObject.Visibility = this.IsReverse ? Visibility.Collapsed : Visibility.Visible;
                    _timer.Start();
                }
                return;
            }
            else
            {
                // With no timer running, false hides the element at once.
                if (!_isRunning)
                {
                    base.AssociatedObject.Visibility = this.IsReverse ? Visibility.Visible : Visibility.Collapsed;
                }
                return;
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            _isRunning = false;
            base.AssociatedObject.Visibility = this.IsReverse ? Visibility.Visible : Visibility.Collapsed;
            _timer.Stop();
        }
    }
}
