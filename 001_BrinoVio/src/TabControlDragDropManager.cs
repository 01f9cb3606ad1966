/*
 * Lets the user reorder the tabs of a WPF TabControl by dragging them sideways. Assigning
 * TabControl hooks the preview mouse down, move and up events. The press records the tab under the
 * cursor and lifts it above the others. The first horizontal move precomputes offset thresholds
 * and captures the mouse, and later moves shift the dragged tab by margin while animating each
 * neighbour it passes one tab width the other way. On release, the dragged tab eases to the slot
 * it reached, MoveTab moves it in the ObservableCollection<TabItem> bound as ItemsSource, and
 * every margin is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ThicknessAnimation = System.Windows.Media.Animation.ThicknessAnimation;

namespace BrinoVio
{
    public class TabControlDragDropManager
    {
        private TabControl _tabControl;

        /// <summary>
        /// This maps non-TabItem items to their containers for AsTabItem. It is created on first
        /// access through ObjectToContainer.
        /// </summary>
        private Dictionary<object, DependencyObject> ObjectToContainerMap;

        private bool _canInitiateDrag;
        /// <summary>
        /// This is the index of the pressed tab, or -1. While it is set and the button is held,
        /// each mouse move forces the selection back to it; MoveTab clears it.
        /// </summary>
        private int _indexToSelect;
        private double overlap, leftMargin, rightMargin, maxTabWidth, minTabWidth, defaultMeasureHeight, currentTabWidth;
        /// <summary>
        /// captureGuard counts horizontal moves since the press, so the thresholds are built once
        /// per drag. originalIndex is the pressed tab's 0-based index. slideIndex is the dragged
        /// tab's current slot counted from 1, matching slideIntervals, whose entry 0 is negative
        /// infinity.
        /// </summary>
        private int captureGuard, originalIndex, slideIndex;
        /// <summary>
        /// These are the horizontal drag offsets at which the dragged tab crosses into a
        /// neighbouring slot. The list is null until the first horizontal move of a drag.
        /// </summary>
        private List<double> slideIntervals;

        private TabItem draggedTab;
        private Point downPoint;

        public TabControlDragDropManager()
        {
            _indexToSelect = -1;
        }

        public TabControlDragDropManager(TabControl tabControl) : this()
        {
            TabControl = tabControl;
        }


        /// <summary>
        /// Setting the control moves the three preview mouse handlers from the old control to the
        /// new one, so one manager drives at most one TabControl at a time.
        /// </summary>
        public TabControl TabControl
        {
            get
            {
                return _tabControl;
            }
            set
            {
                if (_tabControl != null)
                {
                    _tabControl.PreviewMouseLeftButtonDown -= TabControl_PreviewMouseLeftButtonDown;
                    _tabControl.PreviewMouseMove -= TabControl_PreviewMouseMove;
                    _tabControl.PreviewMouseLeftButtonUp -= _TabControl_PreviewMouseLeftButtonUp;
                }

                _tabControl = value;
                if (_tabControl != null)
                {
                    _tabControl.PreviewMouseLeftButtonDown += TabControl_PreviewMouseLeftButtonDown;
                    _tabControl.PreviewMouseMove += TabControl_PreviewMouseMove;
                    _tabControl.PreviewMouseLeftButtonUp += _TabControl_PreviewMouseLeftButtonUp;
                }
            }
        }

        private Dictionary<object, DependencyObject> ObjectToContainer => ObjectToContainerMap ?? (ObjectToContainerMap = new Dictionary<object, DependencyObject>());

        /// <summary>
        /// Returns the item itself when it is a TabItem, otherwise its container from the map, or
        /// null when none is recorded.
        /// </summary>
        private TabItem AsTabItem(object item)
        {
            var tabItem = item as TabItem;
            if (tabItem == null)
            {
                if (item != null)
                {
                    if (ObjectToContainer.ContainsKey(item))
                        tabItem = ObjectToContainer[item] as TabItem;
                }
            }
            return tabItem;
        }


        private int GetTabIndex(TabItem item)
        {
            for (var i = 0; i < _tabControl.Items.Count; i++)
            {
                var other = AsTabItem(_tabControl.Items[i]);
                if (Equals(other, item)) return i;
            }
            return -1;
        }

        /// <summary>
        /// The current selection's ZIndex drops to 0 before selecting, undoing the 1000 given to a
        /// dragged tab. An item that is not found leaves the selection unchanged.
        /// </summary>
        private void ChangeSelectedItem(TabItem item)
        {
            var index = GetTabIndex(item);
            if (index <= -1) return;
            if (_tabControl.SelectedItem != null)
                Panel.SetZIndex(AsTabItem(_tabControl.SelectedItem), 0);
            _tabControl.SelectedIndex = index;
        }

        /// <summary>
        /// Reorders by editing the ObservableCollection&lt;TabItem&gt; bound as ItemsSource, and
        /// throws for any other source. The last position is never a target: a toIndex equal to
        /// Count-1 becomes Count-2, so with 5 items a drop at 4 lands at 3. Afterwards all margins
        /// and ZIndex values are reset, which clears the shifts given to neighbours during the
        /// drag.
        /// </summary>
        private void MoveTab(int fromIndex, int toIndex)
        {
            if (_tabControl.Items.Count == 0) return;
            var dataProvider = _tabControl.ItemsSource as System.Collections.ObjectModel.ObservableCollection<TabItem>;
            if (dataProvider == null)
            {
                throw new Exception("A TabControl managed by TabControlDragManager must have its ItemsSource set to an ObservableCollection<ItemType>.");
            }
            if (toIndex == dataProvider.Count - 1) toIndex = dataProvider.Count - 2;
            var movingItem = (TabItem) _tabControl.Items[fromIndex];
            dataProvider.RemoveAt(fromIndex);
            dataProvider.Insert(toIndex, movingItem);
            ArrangeMargins();

            for (var i = 0; i < _tabControl.Items.Count; i++)
            {
                Panel.SetZIndex((TabItem) _tabControl.Items[i], 0);
            }
            // After the insert, Items[toIndex] is the moved tab. Clearing _indexToSelect stops
            // PreviewMouseMove from forcing the old index back.
            movingItem = (TabItem) _tabControl.Items[toIndex];
            _tabControl.SelectedItem = movingItem;
            _indexToSelect = -1;
        }

        private void _TabControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_tabControl.IsMouseCaptured)
            {
                Mouse.Capture(null);
                double stickTo = 0;
                // stickTo turns the reached slot back into pixels. The threshold beside the
                // current slot lies w/3 from a slot edge, so adding or subtracting 2w/3 gives
                // whole tab widths. With w=90, one slot left gives -30-60=-90, two slots right
                // give 120+60=180, and staying in the original slot gives 0.
                if (slideIndex < originalIndex + 1)
                {
                    if (slideIntervals != null) stickTo = slideIntervals[slideIndex + 1] - 2 * currentTabWidth / 3;
                }
                else if (slideIndex > originalIndex + 1)
                {
                    if (slideIntervals != null) stickTo = slideIntervals[slideIndex - 1] + 2 * currentTabWidth / 3;
                }
                Action finished = () =>
                    {
                        if (draggedTab == null) return;
                        ChangeSelectedItem(draggedTab);
                        draggedTab.Margin = new Thickness(0, 0, 0, 0);
                        draggedTab = null;
                        captureGuard = 0;
                        // slideIndex-1 converts the 1-based slot into the collection index.
                        // slideIntervals is null when only vertical movement captured the mouse,
                        // and then nothing is moved.
                        if (slideIntervals != null) MoveTab(originalIndex, slideIndex - 1);
                    };
                Reanimate(draggedTab, stickTo, 0.01, finished);
            }
            else
            {
                // Without capture, the press ended with no horizontal drag, so the tab is just
                // selected and every margin is reset.
                if (draggedTab != null)
                {
                    ChangeSelectedItem(draggedTab);
                    ArrangeMargins();
                }
                draggedTab = null;
                captureGuard = 0;
            }
        }

        private void TabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1) return;
            maxTabWidth = 250;
            minTabWidth = 30;
            leftMargin = 50d;
            rightMargin = 30d;
            overlap = 10d;
            defaultMeasureHeight = 30d;
            // The first tab's width serves as the width of every slot in the thresholds.
            currentTabWidth = ((TabItem) _tabControl.Items[0]).ActualWidth;

            var tabIndex = IndexUnderDragCursor;
            _canInitiateDrag = tabIndex > -1;
            if (_canInitiateDrag)
            {
                _indexToSelect = tabIndex;
            }
            else
            {
                _indexToSelect = -1;
            }
            slideIntervals = null;
            downPoint = e.GetPosition(_tabControl);
            var hit = VisualTreeHelper.HitTest(_tabControl, downPoint);
            if (hit == null) return;
            DependencyObject scanObj = hit.VisualHit;

            // Walks up from the hit visual until it reaches an element that is itself one of the
            // Items, that is, a TabItem placed directly in the collection.
            while (scanObj != null && !_tabControl.Items.Contains(scanObj as UIElement))
            {
                scanObj = VisualTreeHelper.GetParent(scanObj);
            }

            if (scanObj == null) return;

            // Only tabs with a non-null Tag can be dragged.
            if (((TabItem)scanObj).Tag == null) return;
            draggedTab = scanObj as TabItem;
            _tabControl.SelectedItem = draggedTab;
            // Raises the dragged tab above its neighbours so it draws over them while sliding.
            if (draggedTab != null && _tabControl.Items.Count > 1)
                Panel.SetZIndex(draggedTab, 1000);

        }

        private void TabControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            // Keeps the pressed tab selected while the button is held, overriding any other
            // selection change during the press.
            if (_tabControl.SelectedIndex != _indexToSelect && _indexToSelect >= 0 && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                    _tabControl.SelectedIndex = _indexToSelect;
            }

            if (_tabControl.SelectedItem == null) return;
            var tab = GetTabControlItem(_tabControl.SelectedIndex); 
            if (tab == null) return;
            if (draggedTab == null) return;
 
                var pt = e.GetPosition(_tabControl);

                var offsetX = pt.X - downPoint.X;
                var offsetY = downPoint.Y - pt.Y;
                // Equal and opposite left and right margins shift the tab sideways by offsetX
                // without changing the space it takes in the panel.
                draggedTab.Margin = new Thickness(offsetX, 0, downPoint.X - pt.X, 0);

                if (offsetX != 0)
                {
                    // Only the first horizontal move of a press builds the thresholds and captures
                    // the mouse; later moves test against them.
                    var captures = Interlocked.Increment(ref captureGuard);
                    if (captures == 1)
                    {
                        originalIndex = _indexToSelect;
                        slideIndex = originalIndex + 1;
                        slideIntervals = new List<double> {double.NegativeInfinity};
                        for (var i = 1; i <= _tabControl.Items.Count; i++)
                        {
                            var ds = i - slideIndex;
                            var sgn = (ds == 0) ? 0 : ds/Math.Abs(ds);
                            // A neighbour's threshold is reached once the tab has moved a third of
                            // a width into the adjacent slot, plus one full width for each slot
                            // further away. With w=90 and the tab pressed at index 1 (slideIndex
                            // 2) among 4 tabs, i=1..4 give -30, 0, 30, 120, so the list is [-inf,
                            // -30, 0, 30, 120, +inf].
                            var x = Math.Min(1, Math.Abs(ds))*(sgn*currentTabWidth/3 + (Math.Abs(ds) < 2 ? 0 : (ds - sgn)*currentTabWidth));
                            slideIntervals.Add(x);
                        }
                        slideIntervals.Add(double.PositiveInfinity);
                        _tabControl.CaptureMouse();
                    }
                    else
                    {
                        var slid = 0;
                        // Crossing a threshold moves slideIndex one slot. SwapSlideInterval leaves
                        // 0 at the new slot and the crossed threshold at the old one, so moving
                        // back over it reverses the step. From the list above, an offset of -40
                        // gives [-inf, 0, -30, 30, 120, +inf] with slideIndex 1, and returning
                        // past -30 restores the list.
                        if (slideIntervals != null && (slideIndex > 0 && offsetX < slideIntervals[slideIndex - 1]))
                        {
                            SwapSlideInterval(slideIndex - 1);
                            slideIndex--;
                            slid = 1;
                        }
                        else if (slideIntervals != null && offsetX > slideIntervals[slideIndex + 1])
                        {
                            SwapSlideInterval(slideIndex + 1);
                            slideIndex++;
                            slid = -1;
                        }
                        if (slid != 0)
                        {
                            // slid is the direction the passed neighbour shifts: +1 tab width when
                            // the dragged tab passes it leftward, -1 rightward. When the move
                            // returns toward the original slot, slid becomes 0 and changed picks
                            // the neighbour shifted earlier so it goes back to 0. That is index
                            // slideIndex when moving left and slideIndex-2 when moving right;
                            // otherwise changed=1 picks the tab just passed.
                            var original = originalIndex + 1;
                            var changed = 1;
                            if (slid > 0 && slideIndex >= original)
                            {
                                slid = 0;
                                changed = 0;
                            }
                            else if (slid < 0 && slideIndex <= original)
                            {
                                slid = 0;
                                changed = 2;
                            }
                            var stuck = _tabControl.Items[slideIndex - changed] as TabItem;
                            // The last item is never shifted, matching MoveTab, which never
                            // targets it.
                            if (!Equals(stuck, draggedTab) && slideIndex - changed < _tabControl.Items.Count - 1)
                            {
                                StickyReanimate(stuck, slid*currentTabWidth, 0.01);
                            }

                        }
                    }
                    return;
                }
                // A purely vertical move captures the mouse without building thresholds, so the
                // release re-selects the tab at offset 0 and moves nothing.
                if (offsetY != 0)
                {
                _tabControl.CaptureMouse();
                }
            
        }


        /// <summary>
        /// Returns null until the container generator has produced the tab containers.
        /// </summary>
        private TabItem GetTabControlItem(int index)
        {
            if (_tabControl.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) return null;
            return _tabControl.ItemContainerGenerator.ContainerFromIndex(index) as TabItem;
        }

        /// <summary>
        /// Gives the 0-based index of the first tab whose rendered bounds contain the mouse, or -1.
        /// </summary>
        private int IndexUnderDragCursor
        {
            get
            {
                int index = -1;
                for (var i = 0; i < _tabControl.Items.Count; ++i)
                {
                    var item = this.GetTabControlItem(i);
                    if (this.IsMouseOver(item))
                    {
                        index = i;
                        break;
                    }
                }
                return index;
            }
        }

        /// <summary>
        /// Compares the mouse position that MouseUtilities reports relative to target with the
        /// target's descendant bounds in its own coordinates.
        /// </summary>
        private bool IsMouseOver(Visual target)
        {
          var bounds = VisualTreeHelper.GetDescendantBounds(target);
          var mousePos = MouseUtilities.GetMousePosition(target);
          return bounds.Contains(mousePos);
        }

        /// <summary>
        /// Storyboard removal drops the animated value, so the completion action writes the same
        /// margin as a local value to keep the tab shifted.
        /// </summary>
        private static void StickyReanimate(TabItem tab, double left, double duration)
        {
            Action keepMargin = () => { tab.Margin = new Thickness(left, 0, -left, 0); };
            Reanimate(tab, left, duration, keepMargin);
        }

        /// <summary>
        /// Animates the margin to a symmetric sideways shift over duration seconds, which is 0.01
        /// at every call site. completed then runs; a null tab returns without running it.
        /// </summary>
        private static void Reanimate(TabItem tab, double left, double duration, Action completed)
        {
            if (tab == null) return;
            var margin = new Thickness(left, 0, -left, 0);
            var ta = new ThicknessAnimation(tab.Margin, margin, new Duration(TimeSpan.FromSeconds(duration)));
            Storyboard.SetTarget(ta, tab);
            Storyboard.SetTargetProperty(ta, new PropertyPath(FrameworkElement.MarginProperty));
            var sb = new Storyboard();
            sb.Children.Add(ta);
            sb.Completed += (o, ea) =>
            {
                // Removing the storyboard frees Margin from the animation, so later direct
                // assignments in completion actions and ArrangeMargins take effect.
                sb.Remove();
                if (completed != null) completed();
            };
            sb.Begin();
        }

        /// <summary>
        /// Moves the crossed threshold into the current slot and writes 0 at the crossed slot,
        /// where the tab now sits.
        /// </summary>
        private void SwapSlideInterval(int index)
        {
            if (slideIntervals == null) return;
            slideIntervals[slideIndex] = slideIntervals[index];
            slideIntervals[index] = 0d;
        }

        /// <summary>
        /// Resets every tab's margin to zero, clearing drag offsets and neighbour shifts.
        /// </summary>
        public void ArrangeMargins()
        {
            foreach (TabItem tab in TabControl.Items)
            {
                tab.Margin = new Thickness(0);
            }
        }
    }

}
