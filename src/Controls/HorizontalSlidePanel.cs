/*
 * Lays out a ListBox's items in one horizontal row so that the selected item sits near the middle
 * of the ListBox. Items outside the computed window are arranged into an empty rectangle, and
 * items within 70 px of either edge are disabled. On Loaded the panel finds its ListBox and
 * subscribes to its selection and size changes. Each of those changes invalidates measure and
 * arrange, so ArrangeOverride reruns against the ListBox's current ActualWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SydeLix.MultiFamily.Controls
{
    //用绑定ListBox的SelectedItem被选中元素显示在中间
    public class HorizontalSlidePanel : VirtualizingStackPanel
    {
        /// <summary>
        /// Stays null until Loaded; while it is null, ArrangeOverride returns without placing any
        /// child.
        /// </summary>
        ListBox parent;
        public HorizontalSlidePanel()
        {
            Orientation = Orientation.Horizontal;
            Loaded += HorizontalPanel_Loaded;
        }

        void HorizontalPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects to be the items host of a ListBox template, with the visual parent an
            // ItemsPresenter whose templated parent is the ListBox.
            parent = (this.VisualParent as ItemsPresenter)?.TemplatedParent as ListBox;
            parent.SelectionChanged += Parent_SelectionChanged;

            parent.SizeChanged += Parent_SizeChanged;

            InvalidateMeasure();
            InvalidateArrange();
        }

        private void Parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
            InvalidateArrange();
        }

        void Parent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InvalidateMeasure();
            InvalidateArrange();
        }

        public override void OnApplyTemplate() => base.OnApplyTemplate();

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (parent == null)
                return arrangeSize;

            // The first selected ListBoxItem wins. With no selection the index stays 0, so the
            // first-item branch below handles it.
            int selectedIndex = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                if ((Children[i] as ListBoxItem).IsSelected)
                {
                    selectedIndex = i;
                    break;
                }
            }

            if (selectedIndex > 0)
            {
                //中间位置
                var eachW = Children[selectedIndex].DesiredSize.Width;
                // middleWidth is the left edge that centres one item. With ActualWidth 800 and
                // items 100 wide, it is 350, and extCount is ceil((350-70)/100) = 3.
                var middleWidth = (parent.ActualWidth - Children[0].DesiredSize.Width) / 2;
                //选中项的两边各可以显示多少个元素
                var extCount = (int)Math.Ceiling((middleWidth - 70) / eachW);

                // With selectedIndex 5 and extCount 3, items 2 through 9 are placed; end is
                // clamped to the last child.
                int start = selectedIndex - extCount;
                if (start < 0)
                    start = 0;
                int end = start + (extCount * 2 + 1);
                if (end > (Children.Count - 1))
                    end = Children.Count - 1;

                //起始位置，选中项左边有多少个，需要多少空间的起始位置
                var xpos = middleWidth - extCount * eachW;

                // If the second item is selected from the start, or if all items fit (Count <=
                // floor(2.8)*2+1 = 5), drawing starts one item left of centre at 250.
                if ((start == 0 && selectedIndex == 1) ||
                    Children.Count <= (int)Math.Floor((middleWidth - 70) / eachW) * 2 + 1)
                {
                    xpos = middleWidth - eachW;
                }

                for (int i = 0; i < Children.Count; i++)
                {
                    // A zero rectangle at the origin hides children outside the start..end window.
                    if (i < start || i > end)
                        Children[i].Arrange(new Rect(0, 0, 0, 0));
                    else
                    {
                        Children[i].IsEnabled = true;
                        // A child that would cross the 70 px margin on either side is still drawn
                        // but disabled. At xpos 50 the first placed item is disabled.
                        if ((xpos + eachW) > (parent.ActualWidth - 70) || xpos < 70)
                        {
                            Children[i].IsEnabled = false;
                        }
                        Children[i].Arrange(new Rect(xpos, 0, eachW, Children[i].DesiredSize.Height));
                        xpos += Children[i].DesiredSize.Width;
                    }
                }
            }
            else if (parent != null && Children.Count > 0)
            {
                // Handles no selection or the first item selected. extCount stays fractional here,
                // so with the same numbers xpos is 350 - floor(2.8)*100 = 150.
                var eachW = Children[0].DesiredSize.Width;
                var middleWidth = (parent.ActualWidth - Children[0].DesiredSize.Width) / 2;

                var extCount = (middleWidth - 70) / eachW;
                var xpos = middleWidth - Math.Floor(extCount) * eachW;
                // A lone item is placed at middleWidth, which centres it.
                if (Children.Count == 1)
                {
                    Children[0].Arrange(new Rect(middleWidth, 0, Children[0].DesiredSize.Width, Children[0].DesiredSize.Height));
                }
                else
                {
                    for (int i = 0; i < Children.Count; i++)
                    {
                        Children[i].IsEnabled = true;
                        if (xpos > parent.ActualWidth)
                        {
                            Children[i].Arrange(new Rect(0, 0, 0, 0));
                        }
                        // The same right-edge margin rule applies, so items reaching past
                        // ActualWidth - 70 are disabled.
                        if ((xpos + eachW) > (parent.ActualWidth - 70))
                        {
                            Children[i].IsEnabled = false;
                        }
                        Children[i].Arrange(new Rect(xpos, 0, Children[i].DesiredSize.Width, Children[i].DesiredSize.Height));
                        xpos += Children[i].DesiredSize.Width;
                    }
                }
            }

            return arrangeSize;
        }
    }
}
