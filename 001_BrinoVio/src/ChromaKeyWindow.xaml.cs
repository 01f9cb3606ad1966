/*
 * Lets the user pan and zoom a picture inside a scroll viewer. The constructor wires the mouse and
 * slider handlers, the mouse wheel steps a slider, and the slider's value becomes the scale of a
 * transform. Dragging with the left button shifts the scroll offsets by the pointer's movement
 * while the mouse is captured. After each zoom, the scroll-change handler moves the offsets so
 * that a chosen grid point stays in place: the point under the cursor for a wheel zoom, otherwise
 * the point at the viewport centre. A static helper collects the logical descendants of a given
 * type.
 */
namespace BrinoVio
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;

    using AutomationPeer = System.Windows.Automation.Peers.AutomationPeer;

    using MahApps.Metro.Controls;

    /// <summary>
    /// Interaction logic for ChromaKeyWindow.xaml
    /// </summary> 
    public partial class ChromaKeyWindow
    {
        /// <summary>
        /// Grid point at the viewport centre, captured on every slider change; it is the zoom
        /// anchor when no wheel position is pending.
        /// </summary>
        private Point? _lastCenterPositionOnTarget;
        /// <summary>
        /// Grid point under the cursor when the wheel turned; the next extent change uses it and
        /// clears it.
        /// </summary>
        private Point? _lastMousePositionOnTarget;
        /// <summary>
        /// Last pointer position in viewer coordinates during a drag; null when no drag is in
        /// progress.
        /// </summary>
        private Point? _lastDragPoint;

        /// <summary>
        /// Set when the pointer moves while the button is held; reset on each new press.
        /// </summary>
        private bool _isMoved;

        public ChromaKeyWindow()
        {
            this.InitializeComponent();

            this.KeyTypeBox.SelectedIndex = 0;

            this.scrollViewer.ScrollChanged += this.OnScrollViewerScrollChanged;
            this.scrollViewer.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            // The release is handled in both the preview and bubbling phases, so the drag ends
            // even when a child marks the bubbling event handled.
            this.scrollViewer.PreviewMouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.scrollViewer.PreviewMouseWheel += this.OnPreviewMouseWheel;
            this.scrollViewer.PreviewMouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.scrollViewer.MouseMove += this.OnMouseMove;
            this.slider.ValueChanged += this.OnSliderValueChanged;
        }

        public void SetControlledObject(object pObject)
        {
        }

        private void UpdateKey()
        {
        }

        /// <summary>
        /// Returns every logical descendant of parent that is a T, in depth-first pre-order; parent
        /// itself is not included, and a tree with no match gives an empty list.
        /// </summary>
        public static List<T> GetLogicalChildCollection<T>(object parent) where T : DependencyObject
        {
            List<T> logicalCollection = new List<T>();
            GetLogicalChildCollection(parent as DependencyObject, logicalCollection);

            return logicalCollection;
        }

        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            System.Collections.IEnumerable children = LogicalTreeHelper.GetChildren(parent);

            foreach (object child in children)
            {
                if (child is DependencyObject)
                {
                    DependencyObject depChild = child as DependencyObject;
                    if (child is T)
                    {
                        logicalCollection.Add(child as T);
                    }

                    // Recurses into every DependencyObject child, matched or not, so matches
                    // nested under non-matching elements are still found.
                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }

        private void UpdateSliderControls()
        {
        }

        private void ctrl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void UpdatePicture(object pFrameRes)
        {
        }

        #region Image zoom in, zoom out

        // Handle mouse movement and complete dragging operation.
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while a drag started inside the viewport is active.
            if (this._lastDragPoint.HasValue)
            {
                if (e.GetPosition(this.scrollViewer) != this._lastDragPoint)
                {
                    this._isMoved = true;
                }

                Point posNow = e.GetPosition(this.scrollViewer);

                double dX = posNow.X - this._lastDragPoint.Value.X;
                double dY = posNow.Y - this._lastDragPoint.Value.Y;

                this._lastDragPoint = posNow;

                // Subtracting the pointer delta makes the content follow the pointer: moving right
                // by 10 pixels lowers the horizontal offset by 10.
                this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset - dX);
                this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset - dY);
            }
        }

        // Initiate the dragging operation.
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point Position = e.GetPosition(this.scrollViewer);

            // Clears any previous drag first, so a press outside the viewport leaves no drag
            // active.
            this._lastDragPoint = null;
            this._isMoved = false;

            // Presses to the right of or below the viewport, where the scroll bars sit, do not
            // start a drag.
            if (Position.X <= this.scrollViewer.ViewportWidth && Position.Y < this.scrollViewer.ViewportHeight)
            {
                this.scrollViewer.Cursor = Cursors.SizeAll;
                this._lastDragPoint = Position;

                // Capturing the mouse keeps MouseMove and the button release arriving even if the
                // pointer leaves the viewer mid-drag.
                Mouse.Capture(this.scrollViewer);
            }
        }

        // Handle zoom over cursor position
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Stored in grid coordinates before the scale changes, so the scroll-change handler
            // can compare it with where that point lands afterward.
            this._lastMousePositionOnTarget = Mouse.GetPosition(this.grid);

            if (e.Delta > 0)
            {
                // Each notch moves the slider by one whatever the size of the delta; the slider's
                // range bounds the resulting scale.
                this.slider.Value += 1;
            }

            if (e.Delta < 0)
            {
                this.slider.Value -= 1;
            }

            // Marking the event handled keeps the scroll viewer from also scrolling the content.
            e.Handled = true;
        }

        // Complete dragging operation.
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.scrollViewer.Cursor = Cursors.Arrow;
            this.scrollViewer.ReleaseMouseCapture();
            this._lastDragPoint = null;
        }

        // Scaling the view.
        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Uniform scaling: a value of 2 doubles both dimensions, which grows the scroll extent
            // and raises ScrollChanged.
            this.scaleTransform.ScaleX = e.NewValue;
            this.scaleTransform.ScaleY = e.NewValue;

            Point centerOfViewport = new Point(this.scrollViewer.ViewportWidth / 2, this.scrollViewer.ViewportHeight / 2);
            // Recorded on every slider change as the fallback anchor for the next extent change.
            this._lastCenterPositionOnTarget = this.scrollViewer.TranslatePoint(centerOfViewport, this.grid);
        }

        // Handle right scaling when view size is changing.
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only changes in content size matter; plain scrolling, including the offsets set
            // below, leaves the extent unchanged and does nothing here.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                // A pending wheel position takes priority over the viewport centre. It is cleared
                // after use, so a later slider move anchors on the centre.
                if (!this._lastMousePositionOnTarget.HasValue)
                {
                    if (this._lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new Point(this.scrollViewer.ViewportWidth / 2, this.scrollViewer.ViewportHeight / 2);
                        Point centerOfTargetNow = this.scrollViewer.TranslatePoint(centerOfViewport, this.grid);

                        targetBefore = this._lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    targetBefore = this._lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(this.grid);

                    this._lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // Converts grid units to extent units: with a grid 1000 wide and a scale of 2
                    // the extent is 2000, giving a multiplier of 2.
                    double multiplicatorX = e.ExtentWidth / this.grid.Width;
                    double multiplicatorY = e.ExtentHeight / this.grid.Height;

                    // Example: offset 200 and cursor 100 pixels into the viewport put grid x 300
                    // under the cursor. After scaling by 2 the same offset shows grid x 150 there,
                    // so dX is -150 and the offset becomes 200 + 300 = 500. Then (500 + 100) / 2
                    // brings grid x 300 back under the cursor.
                    double newOffsetX = this.scrollViewer.HorizontalOffset - (dXInTargetPixels * multiplicatorX);
                    double newOffsetY = this.scrollViewer.VerticalOffset - (dYInTargetPixels * multiplicatorY);

                    // A grid Width or Height left unset reads as NaN and spreads into the offsets;
                    // the adjustment is then skipped.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    this.scrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    this.scrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }

        #endregion

        #region Controls events handling

        private void ResetChromaKey(object sender, RoutedEventArgs e)
        {
        }

        private void ApplyChromaKey(object sender, RoutedEventArgs e)
        {
        }

        private void AutoDetectKey(object sender, RoutedEventArgs e)
        {
        }

        private void UndoClick(object sender, RoutedEventArgs e)
        {
        }

        private void RedoClick(object sender, RoutedEventArgs e)
        {
        }

        private void ClearOnExit(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
