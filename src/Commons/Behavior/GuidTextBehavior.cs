/*
 * Draws placeholder text, and on demand error text, over a control as adorners instead of changing
 * its content. A derived behavior reports the control's current value through UpdateGuidVisible.
 * An empty value queues the guide text to be drawn at render priority, while a non-empty one
 * removes every adorner on the control and clears any error. Setting IsError to true swaps the
 * adorners for ErrorText; setting it to false, or unloading the control, removes them. Its
 * properties are registered with the closed generic type as owner, so each GuidTextBehavior<T>
 * type has its own set and derived behaviors do not clash over names.
 */
namespace SydeLix.MultiFamily.Commons.Behavior
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Interactivity;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// TextBox의 구 버전 Placeholder 텍스트 처리
    /// </summary>
    public class GuidTextBehavior<T> : Behavior<Control>
    {
        #region 바인딩 구성 요소..
        /// <summary>
        /// GuideText
        /// </summary>
        public static DependencyProperty GuidTextProperty = DependencyProperty.Register("GuidText", typeof(string), typeof(GuidTextBehavior<T>));

        /// <summary>
        /// GuideText Forground color
        /// </summary>
        public static DependencyProperty ForegroundGuidTextProperty = DependencyProperty.Register("ForegroundGuidText", typeof(Brush), typeof(GuidTextBehavior<T>));

        /// <summary>
        /// 저장등에서 Exception이 발생하였을 경우를 대비하여 위한 Visible 효과
        /// </summary>
        public static DependencyProperty IsErrorProperty = DependencyProperty.Register("IsError", typeof(Boolean), typeof(GuidTextBehavior<T>), new FrameworkPropertyMetadata(false,
                                                                                                                                                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                                                                        new PropertyChangedCallback(OnChangedIsError)));
        /// <summary>
        /// Fires only when IsError actually changes. Setting it to its current value does nothing,
        /// which is what stops IsVisbleError(false) from recursing when it resets IsError.
        /// </summary>
        private static void OnChangedIsError(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GuidTextBehavior<T>).IsVisbleError((bool)e.NewValue);
        }
        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        /// <summary>
        /// IsError = true 일 경우에 출력할 텍스트
        /// </summary>
        public static DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string), typeof(GuidTextBehavior<T>), new PropertyMetadata(OnChangedErrorText));
        private static void OnChangedErrorText(DependencyObject s, DependencyPropertyChangedEventArgs a)
        {
            (s as GuidTextBehavior<T>).UpdateErrorText();
        }
        public string ErrorText
        {
            get { return GetValue(ErrorTextProperty) as string; }
            set { SetValue(ErrorTextProperty, value); }
        }

        /// <summary>
        /// IsError = True 일 경우에 출력할 텍스트 포그라운드 색상
        /// </summary>
        public static DependencyProperty ForegroundErrorTextProperty = DependencyProperty.Register("ForegroundErrorText", typeof(Brush), typeof(GuidTextBehavior<T>), new PropertyMetadata((SolidColorBrush)new BrushConverter().ConvertFrom("#FFE20F0F")));

        /// <summary>
        /// The property shares its name with the WPF type, so calls like AdornerLayer.GetAdorners
        /// in this class resolve to the type's static method.
        /// </summary>
        public AdornerLayer AdornerLayer { get; private set; }

        /// <summary>
        /// GuideText
        /// </summary>
        public string GuidText
        {
            get { return GetValue(GuidTextProperty) as string; }
            set { SetValue(GuidTextProperty, value); }
        }

        /// <summary>
        /// GuideText Forground color
        /// </summary>
        public Brush ForegroundGuidText
        {
            get { return GetValue(ForegroundGuidTextProperty) as Brush; }
            set { SetValue(ForegroundGuidTextProperty, value); }
        }

        /// <summary>
        /// IsError = True 일 경우에 출력할 텍스트 포그라운드 색상
        /// </summary>
        public Brush ForegroundErrorText
        {
            get { return GetValue(ForegroundErrorTextProperty) as Brush; }
            set { SetValue(ForegroundErrorTextProperty, value); }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public GuidTextBehavior()
        {

        }        

        #region Behavior 동작 메서드들..
        /// <summary>
        /// 측서 초기화
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.Loaded += AssociatedObject_Loaded;
            base.AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            base.AssociatedObject.Unloaded -= AssociatedObject_Unloaded;           
            base.OnDetaching();
        }
        #endregion      

        #region UI 이벤트들..
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            // Through the IsError callback, this removes the error adorner and any guide text when
            // the control unloads. If IsError is already false, no callback runs.
            this.IsError = false;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Stays null until Loaded; until then the adorners are left alone.
            this.AdornerLayer = AdornerLayer.GetAdornerLayer(base.AssociatedObject);
        }
        #endregion

        internal void UpdateGuidVisible(object value)
        {
            // A null value, or one whose text is blank, counts as empty. An unselected ComboBox or
            // an item whose ToString is whitespace both qualify.
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                // The guide is built later on the dispatcher at render priority rather than inside
                // the caller. The GuidText and visibility checks are made at that later time.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    if (!string.IsNullOrWhiteSpace(this.GuidText) && base.AssociatedObject.IsVisible)
                    {
                        Brush textBrush = this.ForegroundGuidText != null ? this.ForegroundGuidText : base.AssociatedObject.Foreground;
                        double width = base.AssociatedObject.ActualWidth;
                        // A ComboBox's guide is made 40 narrower when it is wider than 40. For
                        // example, an ActualWidth of 150 gives 110, while 30 stays 30.
                        if (base.AssociatedObject is ComboBox)
                        {
                            if (width > 40)
                            {
                                width = width - 40;
                            }
                        }

                        // Copies font size and padding from the control, so the guide sits where
                        // the control's content would.
                        TextBlock textBlock = new TextBlock()
                        {
                            Text = this.GuidText,
                            FontSize = base.AssociatedObject.FontSize,
                            Foreground = textBrush,
                            Margin = base.AssociatedObject.Padding,
                            Width = width
                        };

                        // This constructor of TextAdorner makes the guide ignore hit tests and
                        // focus.
                        this.AdornerLayer.Add(new TextAdorner(base.AssociatedObject, textBlock));
                    }

                    return;
                }));
            }
            else
            {
                // GetAdorners returns null when the control has no adorners, hence the check
                // before looping.
                if (this.AdornerLayer != null && AdornerLayer.GetAdorners(base.AssociatedObject) != null)
                {
                    // Removes every adorner on the control, not only the guide text, so an error
                    // adorner goes too.
                    foreach (Adorner ad in AdornerLayer.GetAdorners(base.AssociatedObject))
                    {
                        this.AdornerLayer.Remove(ad);
                    }
                }

                // Clearing the error through IsVisbleError also sets IsError to false, whose
                // callback calls IsVisbleError(false) once more. That second pass finds nothing to
                // remove and leaves IsError unchanged, so it stops.
                if (this.IsError)
                {
                    // 굳이 번거롭게 체크 하지 않는다.
                    IsVisbleError(false);
                }
            }
        }

        private void UpdateErrorText()
        {
            if (this.AdornerLayer != null && AdornerLayer.GetAdorners(base.AssociatedObject) != null)
            {
                foreach (Adorner ad in AdornerLayer.GetAdorners(base.AssociatedObject))
                {
                }
            }
        }

        /// <summary>
        /// Called by IsError's change callback with the new value, and by UpdateGuidVisible to
        /// clear an error.
        /// </summary>
        internal virtual void IsVisbleError(bool isVisible)
        {
            if (isVisible)
            {
                // Shows nothing if ErrorText is blank or the control is hidden; IsError then stays
                // true.
                if (!string.IsNullOrWhiteSpace(this.ErrorText) && base.AssociatedObject.IsVisible)
                {
                    Brush textBrush = this.ForegroundErrorText;

                    // Unlike the guide, the error uses a fixed font size of 14 and
                    // ForegroundErrorText, and it is created at once rather than through the
                    // dispatcher.
                    var textBlock = new TextBlock()
                    {
                        Text = this.ErrorText,
                        FontSize = 14,
                        Foreground = textBrush,
                        Margin = base.AssociatedObject.Padding
                    };

                    // The error adorner replaces all adorners on the control, but it is only added
                    // when the control already has one, such as the guide text. With none,
                    // GetAdorners is null and nothing is drawn.
                    if (this.AdornerLayer != null && AdornerLayer.GetAdorners(base.AssociatedObject) != null)
                    {
                        foreach (Adorner ad in AdornerLayer.GetAdorners(base.AssociatedObject))
                        {
                            this.AdornerLayer.Remove(ad);
                        }

                        this.AdornerLayer.Add(new TextAdorner(base.AssociatedObject, textBlock));
                    }                    
                }
            }
            else
            {
                if (this.AdornerLayer != null && AdornerLayer.GetAdorners(base.AssociatedObject) != null)
                {
                    foreach (Adorner ad in AdornerLayer.GetAdorners(base.AssociatedObject))
                    {
                        this.AdornerLayer.Remove(ad);
                    }
                }

                // Resetting IsError here keeps the property in step when the error is cleared from
                // UpdateGuidVisible rather than by the binding.
                this.IsError = false;
            }
        }
    }
}
