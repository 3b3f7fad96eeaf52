/*
 * Holds any object in its Data dependency property. As a Freezable, it must have
 * CreateInstanceCore return a new BindingProxy so that WPF can clone it.
 */
using System.Windows;

namespace SydeLix.MultiFamily.Controls
{
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore() => new BindingProxy();

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
