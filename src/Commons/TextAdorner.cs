/*
 * Draws an arbitrary visual over another element as an adorner, optionally centered vertically.
 * The content sits in one ContentPresenter held in a VisualCollection, which the visual-children
 * overrides expose so WPF measures, arranges and renders it. The adorner sizes itself to the
 * content's desired size. When centering applies, it offsets the content down by half the spare
 * height of the adorned control.
 */
namespace SydeLix.MultiFamily.Commons
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Controls;

    public class TextAdorner : Adorner
    {
        private VisualCollection _Visuals;
        private ContentPresenter _ContentPresenter;
        private bool _isVerticalCenter = false;

        public TextAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this._Visuals = new VisualCollection(this);
            this._ContentPresenter = new ContentPresenter();
            this._Visuals.Add(this._ContentPresenter);

            Control _control = adornedElement as Control;
            // Centering is decided once, here, from the control's VerticalContentAlignment.
            // Changing that alignment later does not move an existing adorner.
            this._isVerticalCenter = _control != null && _control.VerticalContentAlignment == VerticalAlignment.Center;
        }

        public TextAdorner(UIElement adornedElement, Visual content) : this(adornedElement)
        {
            // Clicks and focus pass through to the adorned control underneath.
            this.IsHitTestVisible = false;
            this.Focusable = false;
            this.Content = content;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this._ContentPresenter.Measure(constraint);
            return this._ContentPresenter.DesiredSize;
        }
       
        protected override Size ArrangeOverride(System.Windows.Size finalSize)
        {
            if (this._isVerticalCenter)
            {
                Control _control = this.AdornedElement as Control;
                if (_control != null)
                {
                    // For example, a control 30 high with content 18 high gives a top offset of
                    // (30 - 18) / 2 = 6.
                    this._ContentPresenter.Arrange(new Rect(0, (_control.ActualHeight - finalSize.Height) / 2, finalSize.Width, finalSize.Height));
                }
                else
                {
                    this._ContentPresenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                }
            }
            else
            {
                this._ContentPresenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return this._ContentPresenter.RenderSize;
        }
       
        protected override Visual GetVisualChild(int index)
        {
            return this._Visuals[index];
        }
       
        protected override int VisualChildrenCount
        {
            get { return this._Visuals.Count; }
        }
       
        public object Content
        {
            get { return this._ContentPresenter.Content; }
            set { this._ContentPresenter.Content = value; }
        }
    }
}
