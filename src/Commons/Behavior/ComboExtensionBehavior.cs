/*
 * Shows guide text over a ComboBox while nothing is selected, using the adorner logic of its base
 * class. On Loaded it draws the guide for the current selection. After that it redraws on every
 * selection change and whenever the box becomes visible again. When the box is hidden, every
 * adorner on it is removed. It also declares a FilterableItemsSource property under its own name.
 */
namespace SydeLix.MultiFamily.Commons.Behavior
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Collections;
    using System.Windows.Controls;

    /// <summary>
    /// Combobox 특성들..
    /// </summary>
    public class ComboExtensionBehavior : GuidTextBehavior<ComboBox>
    {
        /// <summary>
        /// 충돌 방지를 위한 새로운 어태치
        /// </summary>
        public static DependencyProperty ItemsSourceFilterableProperty = DependencyProperty.Register("FilterableItemsSource", typeof(IEnumerable), typeof(ComboExtensionBehavior));
        public IEnumerable FilterableItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceFilterableProperty); }
            set { SetValue(ItemsSourceFilterableProperty, value); }
        }

        private ComboBox _combo = null;

        #region Behavior 동작 메서드들..
        protected override void OnAttached()
        {
            // base.OnAttached subscribes the base Loaded handler first. So on load, the base class
            // has already fetched its AdornerLayer before this class's handler calls
            // UpdateGuidVisible.
            base.OnAttached();            
            base.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }       

        protected override void OnDetaching()
        {
            base.AssociatedObject.Loaded -= AssociatedObject_Loaded;

            if(this._combo != null)
            {
                this._combo.SelectionChanged -= combo_SelectionChanged;
                this._combo = null;
            }

            base.OnDetaching();
        }
        #endregion      

        #region UI 이벤트들..
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            this._combo = base.AssociatedObject as ComboBox;
            base.UpdateGuidVisible(this._combo.SelectedItem);
            this._combo.SelectionChanged += combo_SelectionChanged;
            base.AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
        }

        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            base.UpdateGuidVisible(this._combo.SelectedItem);
        }

        private void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the box becomes visible, the guide is rebuilt from the current selection. When
            // it is hidden, every adorner on the box is removed, including any error text from the
            // base class.
            if((bool)e.NewValue)
            {
                base.UpdateGuidVisible(this._combo.SelectedItem);
            }
            else
            {
                if (AdornerLayer.GetAdorners(base.AssociatedObject) != null)
                {
                    foreach (Adorner ad in AdornerLayer.GetAdorners(base.AssociatedObject))
                    {
                        AdornerLayer.Remove(ad);
                    }
                }
            }
        }
        #endregion
    }
}
