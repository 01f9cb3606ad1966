/*
 * Builds a window that shows one MultiViewElement tile for each tab whose live source is running
 * or whose playlist is not stopped, and lets the user move, resize, remove, restore and re-grid
 * those tiles on FillCanvas. SetControlledObject must run first: it fills _elements and
 * removedItems, lays the tiles out through SplitScreen, and closes the window when nothing
 * qualifies. Each tile's layout is its pixel Width and Height plus a left/top Margin. The mouse
 * handlers turn these into fractions of the canvas size while dragging, and Resize scales every
 * tile when the canvas size changes. A tile's OpenTab closes the window with Number set to that
 * tab's index, and the sync controls raise the bubbling SyncStart routed event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for NewMultiView.xaml
    /// </summary>
    public partial class NewMultiView : MetroWindow
    {
        public NewMultiView()
        {
            InitializeComponent();
        }
        public NewMultiView(MetroWindow parent)
            : this()
        {
            Owner = parent;
        }

        /// <summary>
        /// Holds one "Restore" menu item per removed tile; each item's Tag is the tab index used to
        /// rebuild the tile, and the context menu is refilled from this list every time it opens.
        /// </summary>
        private List<MenuItem> removedItems;
        private ObservableCollection<TabItem> _tabItems;
        private struct SceneElem
        {
            public object LiveStream;
            public string TabName;
            public int TabIndex;
        }

        /// <summary>
        /// Order matters: the tile at position i is placed in smallerRects[i] by the layout
        /// methods, and the first tile added to an empty list is made Master.
        /// </summary>
        private List<MultiViewElement> _elements;
        /// <summary>
        /// Stays -1 unless a tile's OpenTab handler stores its tab index here just before the
        /// window closes.
        /// </summary>
        public int Number = -1;
        private bool IsThread;

        /// <summary>
        /// Hit band for edges, as a fraction of the canvas size; on a 1280-wide canvas 0.01 is 12.8
        /// pixels on either side of a tile edge.
        /// </summary>
        private const double MDblResizeBorderWidth = 0.01;
        /// <summary>
        /// Bubbles, so handlers attached on this window or an element above it receive the sync
        /// request.
        /// </summary>
        public static readonly RoutedEvent SyncStartEvent = EventManager.RegisterRoutedEvent("SyncStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NewMultiView));
        private IMSource previewSource;
        private int garbageCounter;
        private long previewCookie;
        private MElement rootElement;
        private MElement viewElement;
        private Int32Rect[] controlsRects;
        /// <summary>
        /// Grid slots computed by the last layout; newRemoved_Click also reads them to place a
        /// restored tile.
        /// </summary>
        private Rect[] smallerRects;
        /// <summary>
        /// Canvas size the tiles were last scaled against; Resize divides by these, and Loaded
        /// replaces the 1280 x 690 defaults with the real canvas size.
        /// </summary>
        private double _savedWidth = 1280d;
        private double _savedHeight = 690d;


        /// <summary>
        /// Creates tiles from the tabs and returns false after closing the window when none
        /// qualifies. Tabs with a null Tag are skipped and do not advance index, so index counts
        /// only tagged tabs. A running live source wins over the playlist for the same tab.
        /// </summary>
        public bool SetControlledObject(ObservableCollection<TabItem> mainTab)
        {
            removedItems = new List<MenuItem>();
            _elements = new List<MultiViewElement>();
            var countOfElements = 0;
            _tabItems = mainTab;
            var index = 0;
            foreach (var tabItem in _tabItems)
            {
                if (tabItem.Tag != null)
                {
                    var structure = (MainWindow.SendedStructure)tabItem.Tag;
                    eMState state;
                    if (structure.Live != null)
                    {
                        // The state is read through an out parameter; only eMS_Running makes the
                        // live source the one shown.
                        structure.Live.ObjectStateGet(out state);
                        if (state == eMState.eMS_Running)
                        {
                            var newMvElement = new MultiViewElement();
                            if (_elements.Count == 0)
                            {
                                newMvElement.Master = true;
                            }
                            newMvElement.SetControlledObject(structure.Live, structure.Writer, tabItem.Header.ToString(), index);
                            newMvElement.OpenTab += elem_OpenTab;
                            newMvElement.RemoveElem += elem_RemoveElem;
                            _elements.Add(newMvElement);
                            countOfElements++;
                            index++;
                            // Skips the playlist check, so a tab gives at most one tile; index was
                            // already advanced above for this path.
                            continue;
                        }
                    }
                    // Reached when there is no live source or it is not running; any playlist
                    // state other than stopped is accepted.
                    if (structure.Playlist != null)
                    {
                        structure.Playlist.ObjectStateGet(out state);
                        if (state != eMState.eMS_Stopped)
                        {
                            var newMvElement = new MultiViewElement();
                            if (_elements.Count == 0)
                            {
                                newMvElement.Master = true;
                            }
                            newMvElement.SetControlledObject(structure.Playlist, structure.Writer, tabItem.Header.ToString(), index);
                            newMvElement.OpenTab += elem_OpenTab;
                            newMvElement.RemoveElem += elem_RemoveElem;
                            _elements.Add(newMvElement);
                            countOfElements++;
                        }
                    }
                    // Advances for every tagged tab, even one that produced no tile, so later
                    // tiles keep their position among the tagged tabs.
                    index++;
                }
            }
            if (countOfElements == 0)
            {
                Close();
                return false;
            }
            // SplitScreen sizes its grid from the number of tiles, so it must come after the loop
            // has filled _elements.
            SplitScreen(_elements.Count);
            UpdateSyncButton();
            return true;
        }

        /// <summary>
        /// Handles a tile's remove request: the tile is disabled, a "Restore &lt;header&gt;" item
        /// carrying its tab index is queued for the context menu, and the tile leaves both the list
        /// and the canvas. Removing the last tile closes the window. Any exception is swallowed.
        /// </summary>
        private void elem_RemoveElem(object sender, RoutedEventArgs e)
        {
            try
            {
                var element = (MultiViewElement)sender;
                element.Disable();
                var item = new MenuItem();
                item.Header = "Restore " + element.tabHeader;
                item.Click += newRemoved_Click;
                item.Tag = element.tabIndex;
                removedItems.Add(item);

                _elements.Remove(element);
                FillCanvas.Children.Remove(element);
                if (_elements.Count == 0)
                {
                    Close();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Rebuilds a removed tile from the tab's current state rather than from the removed tile,
        /// so the choice of source can differ from when it was removed. If neither source
        /// qualifies, nothing happens and the menu item remains.
        /// </summary>
        private void newRemoved_Click(object sender, RoutedEventArgs e)
        {
            var tabItem = _tabItems[(int)((MenuItem)sender).Tag];
            if (tabItem.Tag != null)
            {
                var structure = (MainWindow.SendedStructure)tabItem.Tag;
                // Pre-set to stopped because the null-conditional call skips ObjectStateGet when
                // Live is null, leaving the value untouched.
                eMState state = eMState.eMS_Stopped;
                structure.Live?.ObjectStateGet(out state);
                object source = structure.Live;
                if (state != eMState.eMS_Running)
                {
                    // Reset so a missing Playlist reads as stopped instead of keeping the live
                    // state from above.
                    state = eMState.eMS_Stopped;
                    structure.Playlist?.ObjectStateGet(out state);
                    source = state != eMState.eMS_Stopped ? structure.Playlist : null;
                }
                if (source != null)
                {
                    var newMvElement = new MultiViewElement();
                    // Only becomes Master when every other tile has been removed.
                    if (_elements.Count == 0)
                    {
                        newMvElement.Master = true;
                    }
                    newMvElement.SetControlledObject(source, structure.Writer, tabItem.Header.ToString(), (int)((MenuItem)sender).Tag);
                    newMvElement.OpenTab += elem_OpenTab;
                    newMvElement.RemoveElem += elem_RemoveElem;
                    // The insert position is clamped to the list length; with tab index 5 and two
                    // tiles left, the new tile goes to position 2, the end.
                    _elements.Insert(Math.Min((int)((MenuItem)sender).Tag, _elements.Count), newMvElement);
                    removedItems.Remove((MenuItem)sender);
                    // The slot is clamped the same way; with four slots and tab index 5 the tile
                    // takes slot 3, which may overlap a tile already there.
                    var rect = smallerRects[Math.Min((int)((MenuItem)sender).Tag, smallerRects.Length - 1)];
                    newMvElement.Width = rect.Width;
                    newMvElement.Height = rect.Height;
                    // Inserted at the start of the child list, so with equal ZIndex it is drawn
                    // beneath the tiles added later.
                    FillCanvas.Children.Insert(0, newMvElement);
                    var thick = new Thickness(rect.Left, rect.Top, 0, 0);
                    newMvElement.Margin = thick;
                    newMvElement.UpdateSize();
                }
            }
        }

        /// <summary>
        /// Reads the shared MainWindow.IsSyncOK flag to pick the button text and passes the same
        /// flag to every tile's DisableButtons.
        /// </summary>
        public void UpdateSyncButton()
        {
            SyncStartStopButton.Content = MainWindow.IsSyncOK
                                          ? BrinoVio.Properties.Resources.SyncStopforAll
                                          : BrinoVio.Properties.Resources.SyncStartButtonContent;
            foreach (var element in _elements)
            {
                element.DisableButtons(MainWindow.IsSyncOK);
            }
        }

        /// <summary>
        /// Number must be set before Close so it is already in place when the window's closing work
        /// runs.
        /// </summary>
        private void elem_OpenTab(object sender, RoutedEventArgs e)
        {
            Number = ((MultiViewElement)sender).tabIndex;
            Close();
        }

        /// <summary>
        /// Tiles count slots row by row on a near-square grid. col starts at floor(sqrt(count));
        /// col grows first, then row, until col * row covers count. For 5: col=2, row=2, 4 &lt; 5
        /// so col=3, 6 &gt;= 5 so 2 rows x 3 columns. For 7: 3 columns, then 6 &lt; 7 so 3 rows. It
        /// uses the window's Width and Height, less 30 for the bottom band.
        /// </summary>
        public void SplitScreen(int count)
        {
            var canvasRect = new Rect(0, 0, Width, Height - 30);
            int col = (int)Math.Floor(Math.Sqrt(count));
            int row = col;
            if (col * row < count)
            {
                col++;
            }
            if (col * row < count)
            {
                row++;
            }
            // Only the first count slots are stored; extra cells in the last row, such as the
            // sixth cell for 5 tiles, are dropped by the index check below.
            smallerRects = new Rect[count];
            var rows = new Rect[row];
            for (int i = 0; i < row; i++)
            {
                rows[i] = new Rect(canvasRect.X, canvasRect.Y + canvasRect.Height / row * i, canvasRect.Width, canvasRect.Height / row);
            }
            var index = 0;
            for (int i = 0; i < row; i++)
            {
                var currentRow = rows[i];
                for (int j = 0; j < col; j++)
                {
                    var currentSmall = new Rect(currentRow.X + currentRow.Width / col * j, currentRow.Y, currentRow.Width / col, currentRow.Height);
                    if (index < count)
                    {
                        smallerRects[index] = currentSmall;
                    }
                    index++;
                }
            }
            // Resize is detached while the tiles are added and placed, and reattached afterwards,
            // so it cannot rescale tiles partway through placement.
            FillCanvas.SizeChanged -= FillCanvas_OnSizeChanged;
            for (int i = 0; i < _elements.Count; i++)
            {
                _elements[i].Width = smallerRects[i].Width;
                _elements[i].Height = smallerRects[i].Height;
                FillCanvas.Children.Add(_elements[i]);
                var thick = new Thickness(smallerRects[i].Left, smallerRects[i].Top, 0, 0);
                _elements[i].Margin = thick;
            }
            FillCanvas.SizeChanged += FillCanvas_OnSizeChanged;
        }

        /// <summary>
        /// Disables every remaining tile when the window closes and then empties the list.
        /// </summary>
        private void NewMultiView_OnClosed(object sender, EventArgs e)
        {
            foreach (var element in _elements)
            {
                element.Disable();
            }
            _elements.Clear();
            GC.Collect();
        }

        #region Actions and Events

        /// <summary>
        /// Starts a drag on the tile under the pointer and chooses what the drag does. The tile is
        /// raised above all others by ZIndex, and its rectangle and the mouse point are saved as
        /// fractions of the canvas size for FillCanvas_OnMouseMove to work from.
        /// </summary>
        private void FillCanvas_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _draggedElement = null;
            var neededElemTest = InputHitTest(e.GetPosition(this));
            var reqTest = neededElemTest as DependencyObject;
            // Walks up from the hit visual to its MultiViewElement, since the hit is usually a
            // child inside the tile.
            var clickedElement = StaticClass.FindParent<MultiViewElement>(reqTest);
            if (clickedElement == null)
            {
                return;
            }
            _draggedElement = clickedElement;
            foreach (var element in _elements)
            {
                Panel.SetZIndex(element, 0);
            }
            Panel.SetZIndex(_draggedElement, 1);

            {
                //Размеры элемента изначальные
                double x;
                double y;
                try
                {
                    x = e.GetPosition(FillCanvas).X / FillCanvas.ActualWidth;
                    y = e.GetPosition(FillCanvas).Y / FillCanvas.ActualHeight;
                    _mRcOriginal.X = (float)(_draggedElement.Margin.Left / FillCanvas.ActualWidth);
                    _mRcOriginal.Y = (float)(_draggedElement.Margin.Top / FillCanvas.ActualHeight);
                    _mRcOriginal.Width = (float)(_draggedElement.Width / FillCanvas.ActualWidth);
                    _mRcOriginal.Height = (float)(_draggedElement.Height / FillCanvas.ActualHeight);
                    _mPtMouseOriginal = new Point(x, y);
                    // Edges are tested in order left, right, top, bottom, and the first match
                    // wins. Example: canvas 1000 wide, tile Margin.Left 200 gives X 0.2; a click
                    // at x 205 gives 0.205, which is within 0.01, so the left edge is resized.
                    if (Math.Abs(x - _mRcOriginal.X) < MDblResizeBorderWidth)
                    {
                        Cursor = Cursors.SizeWE;
                        _mBResizingHor = true;
                        _mBLeftBound = true;
                    }
                    else if (Math.Abs(x - _mRcOriginal.X - _mRcOriginal.Width) < MDblResizeBorderWidth)
                    {
                        Cursor = Cursors.SizeWE;
                        _mBResizingHor = true;
                    }

                    else if (Math.Abs(y - _mRcOriginal.Y) < MDblResizeBorderWidth)
                    {
                        Cursor = Cursors.SizeNS;
                        _mBResizingVert = true;
                        _mBTopBound = true;
                    }
                    else if (Math.Abs(y - _mRcOriginal.Y - _mRcOriginal.Height) < MDblResizeBorderWidth)
                    {
                        Cursor = Cursors.SizeNS;
                        _mBResizingVert = true;
                    }

                    else
                    {
                        // A press inside the tile, away from every edge band, moves the whole
                        // tile.
                        Cursor = Cursors.Arrow;
                        _mBMoving = true;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// While a drag is active, it turns the mouse offset since the press into a new fractional
        /// rectangle and applies it in pixels. Otherwise it only sets the hover cursor for edges.
        /// </summary>
        private void FillCanvas_OnMouseMove(object sender, MouseEventArgs e)
        {
            var mouseXPot = e.GetPosition(FillCanvas).X / FillCanvas.ActualWidth; //Потенциальная координата мыши
            var mouseYPot = e.GetPosition(FillCanvas).Y / FillCanvas.ActualHeight; //Потенциальная координата мыши
            var mpX = e.GetPosition(FillCanvas).X;
            var mpY = e.GetPosition(FillCanvas).Y;
            if (_draggedElement != null)
            {
                // Truncated to whole pixels: a 1000-wide canvas gives a 10-pixel band along each
                // canvas border.
                var deltaX = (int)(FillCanvas.ActualWidth * MDblResizeBorderWidth);
                var deltaY = (int)(FillCanvas.ActualHeight * MDblResizeBorderWidth);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Pressing the button with the pointer in that outer band drops the drag, so
                    // the tile stops following the pointer there.
                    if ((mpX >= 0 && mpX <= deltaX) ||
                       (mpX >= (FillCanvas.ActualWidth - deltaX) && mpX <= FillCanvas.ActualWidth) ||
                       (mpY >= 0 && mpY <= deltaY) ||
                       (mpY >= (FillCanvas.ActualHeight - deltaY) && mpY <= FillCanvas.ActualHeight))
                    {
                        _draggedElement = null;
                        _mBMoving = false;
                        return;
                    }
                }

                // RectangleF is a struct, so rcNew is a copy; _mRcOriginal keeps the press-time
                // rectangle for the whole drag.
                var rcNew = _mRcOriginal;
                if (_mBMoving)
                {
                    Cursor = Cursors.SizeAll;

                    // Example: X 0.2 and the mouse moved from 0.3 to 0.19 gives X 0.09. Within
                    // 0.02 of either canvas side the tile snaps flush to that side.
                    rcNew.X += (float)mouseXPot - (float)_mPtMouseOriginal.X;
                    if (Math.Abs(rcNew.X) <= 2 * MDblResizeBorderWidth)
                    {
                        rcNew.X = 0;
                    }
                    if (Math.Abs(rcNew.X + rcNew.Width - 1) <= 2 * MDblResizeBorderWidth)
                    {
                        rcNew.X = 1 - rcNew.Width;
                    }
                    rcNew.Y += (float)mouseYPot - (float)_mPtMouseOriginal.Y;

                    if (Math.Abs(rcNew.Y) <= 2 * MDblResizeBorderWidth)
                    {
                        rcNew.Y = 0;
                    }

                    if (Math.Abs(rcNew.Y + rcNew.Height - 1) <= 2 * MDblResizeBorderWidth)
                    {
                        rcNew.Y = 1 - rcNew.Height;
                    }
                }
                else
                {
                    Cursor = Cursors.Arrow;
                    // These are the tile's current fractional position and size, used to restore
                    // the axis that is not being resized.
                    var matchOldX = _draggedElement.Margin.Left / FillCanvas.ActualWidth;
                    var matchOldY = _draggedElement.Margin.Top / FillCanvas.ActualHeight;
                    var matchX = _draggedElement.Width / FillCanvas.ActualWidth;
                    var matchY = _draggedElement.Height / FillCanvas.ActualHeight;
                    if (_mBResizingHor)
                    {
                        Cursor = Cursors.SizeWE;
                        if (_mBLeftBound)
                        {
                            // The left edge moves with the mouse while the width shrinks by the
                            // same amount, so the right edge stays put. Example: X 0.2, W 0.3,
                            // delta -0.19 gives X 0.01, which snaps: W becomes 0.31 and X 0; W
                            // then becomes 0.5, keeping the right edge at 0.5.
                            rcNew.X += (float)mouseXPot - (float)_mPtMouseOriginal.X;

                            if (Math.Abs(rcNew.X) <= 1.5 * MDblResizeBorderWidth)
                            {
                                if (!_isLeftWidthChanged)
                                {
                                    rcNew.Width = rcNew.Width + rcNew.X;
                                }
                                _isLeftWidthChanged = true;
                                rcNew.X = 0;
                            }
                            _isLeftWidthChanged = false;
                            rcNew.Width -= (float)mouseXPot - (float)_mPtMouseOriginal.X;
                        }
                        else
                        {
                            // The right edge follows the mouse and snaps to the canvas edge once
                            // it is within 0.015 of it.
                            rcNew.Width += (float)mouseXPot - (float)_mPtMouseOriginal.X;
                            if (Math.Abs(rcNew.X + rcNew.Width - 1) <= 1.5 * MDblResizeBorderWidth)
                            {
                                rcNew.Width = 1 - rcNew.X;
                            }
                        }
                        // A horizontal resize keeps the current top and height, so rounding cannot
                        // creep into the other axis.
                        rcNew.Y = (float)matchOldY;
                        rcNew.Height = (float)matchY;
                        // Passes the new width on to the vertical branch; the press handler sets
                        // only one resize flag, so both branches do not normally run together.
                        matchX = rcNew.Width;
                    }

                    if (_mBResizingVert)
                    {
                        Cursor = Cursors.SizeNS;
                        if (_mBTopBound)
                        {
                            // Mirrors the left-edge case: the top moves with the mouse, the height
                            // shrinks by the same amount, and snapping to 0 keeps the bottom edge
                            // in place.
                            rcNew.Y = rcNew.Y + (float)mouseYPot - (float)_mPtMouseOriginal.Y;
                            if (Math.Abs(rcNew.Y) <= 1.5 * MDblResizeBorderWidth)
                            {
                                if (!_isTopHeightChanged)
                                {
                                    rcNew.Height = rcNew.Height + rcNew.Y;
                                }
                                _isTopHeightChanged = true;
                                rcNew.Y = 0;
                            }
                            _isTopHeightChanged = false;
                            rcNew.Height = rcNew.Height - ((float)mouseYPot - (float)_mPtMouseOriginal.Y);
                        }
                        else
                        {
                            rcNew.Height = rcNew.Height + (float)mouseYPot - (float)_mPtMouseOriginal.Y;

                            if (Math.Abs(rcNew.Y + rcNew.Height - 1) <= 1.5 * MDblResizeBorderWidth)
                            {
                                rcNew.Height = 1 - rcNew.Y;
                            }
                        }
                        rcNew.X = (float)matchOldX;
                        rcNew.Width = (float)matchX;
                    }
                }
                // The position is applied only when neither size falls below the tile's minimum,
                // while the size is clamped to the minimum. A left or top drag past the minimum
                // therefore freezes the tile rather than pushing it along.
                var finW = rcNew.Width * FillCanvas.ActualWidth;
                var finH = rcNew.Height * FillCanvas.ActualHeight;
                if (!(finW < _draggedElement.MinWidth) && !(finH < _draggedElement.MinHeight))
                {
                    var thik = new Thickness(rcNew.X * FillCanvas.ActualWidth, rcNew.Y * FillCanvas.ActualHeight, 0, 0);
                    _draggedElement.Margin = thik;
                }
                _draggedElement.Width = finW < _draggedElement.MinWidth ? _draggedElement.MinWidth : finW;
                _draggedElement.Height = finH < _draggedElement.MinHeight ? _draggedElement.MinHeight : finH;

            }
            else
            {
                // Without a drag, only the cursor is updated from the same edge bands; horizontal
                // edges are tested before vertical ones.
                var hitElement = InputHitTest(e.GetPosition(this));
                var hitObj = hitElement as DependencyObject;
                var neededObj = StaticClass.FindParent<MultiViewElement>(hitObj);
                if (neededObj != null)
                {
                    try
                    {
                        var x = neededObj.Margin.Left / FillCanvas.ActualWidth;
                        var y = neededObj.Margin.Top / FillCanvas.ActualHeight;
                        var w = neededObj.Width / FillCanvas.ActualWidth;
                        var h = neededObj.Height / FillCanvas.ActualHeight;
                        if ((Math.Abs(mouseXPot - x) < MDblResizeBorderWidth) || (Math.Abs(mouseXPot - x - w) < MDblResizeBorderWidth))
                        {
                            Cursor = Cursors.SizeWE;
                        }
                        else if ((Math.Abs(mouseYPot - y) < MDblResizeBorderWidth) || (Math.Abs(mouseYPot - y - h) < MDblResizeBorderWidth))
                        {
                            Cursor = Cursors.SizeNS;
                        }
                        else
                        {
                            Cursor = Cursors.Arrow;
                        }

                    }
                    catch
                    {
                    }
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }

            }
        }

        /// <summary>
        /// Ends any drag and clears every mode flag, so the next press starts from a clean state.
        /// </summary>
        private void FillCanvas_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Cursor = Cursors.Arrow;
            _draggedElement = null;
            _isLeftWidthChanged = false;
            _isTopHeightChanged = false;
            _mBMoving = false;
            _mBResizingHor = false;
            _mBResizingVert = false;
            _mBLeftBound = false;
            _mBTopBound = false;
        }

        /// <summary>
        /// Scales every tile's size and offset by the ratio of the new canvas size to the saved
        /// one. Example: width 1280 to 1920, a 640-wide tile at left 320 becomes 960 wide at 480.
        /// The saved size is then updated so the next change scales from here.
        /// </summary>
        private void Resize()
        {
            foreach (var elem in _elements)
            {
                elem.Width = elem.Width * FillCanvas.ActualWidth / _savedWidth;
                elem.Height = elem.Height * FillCanvas.ActualHeight / _savedHeight;
                var thick = new Thickness(elem.Margin.Left * FillCanvas.ActualWidth / _savedWidth, elem.Margin.Top * FillCanvas.ActualHeight / _savedHeight, 0, 0);
                elem.Margin = thick;
            }
            _savedHeight = FillCanvas.ActualHeight;
            _savedWidth = FillCanvas.ActualWidth;

        }
        /// <summary>
        /// Makes sure tiles get UpdateSize only on the first content render; later renders return
        /// at once.
        /// </summary>
        private bool _shown;
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
            {
                return;
            }
            _shown = true;
            foreach (var element in _elements)
            {
                element.UpdateSize();
            }
        }

        private void FillCanvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// Uses the real canvas size from here on, so the first Resize ratio does not come from the
        /// 1280 x 690 defaults.
        /// </summary>
        private void NewMultiView_OnLoaded(object sender, RoutedEventArgs e)
        {
            _savedHeight = FillCanvas.ActualHeight;
            _savedWidth = FillCanvas.ActualWidth;
        }

        #region Ресайз

        /// <summary>
        /// Drag state shared by the mouse handlers: it is set on press, read on move and cleared on
        /// release or leave.
        /// </summary>
        private Point _mPtMouseOriginal;
        private bool _mBResizingHor;
        private bool _mBResizingVert;
        private bool _mBTopBound;
        private bool _mBLeftBound;
        private bool _mBMoving;
        /// <summary>
        /// The dragged tile's rectangle at press time, stored as fractions of the canvas size (0 to
        /// 1).
        /// </summary>
        private System.Drawing.RectangleF _mRcOriginal;
        private MultiViewElement _draggedElement;
        private bool _isLeftWidthChanged;
        private bool _isTopHeightChanged;

        #endregion

        #region Restore or reset

        /// <summary>
        /// Leaving the canvas ends the drag. The two snap flags are not cleared here; the release
        /// handler clears them.
        /// </summary>
        private void FillCanvas_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
            _draggedElement = null;
            _mBMoving = false;
            _mBResizingHor = false;
            _mBResizingVert = false;
            _mBLeftBound = false;
            _mBTopBound = false;
        }
        #endregion

        #endregion

        /// <summary>
        /// CLR wrapper so callers can subscribe with += to the routed SyncStartEvent.
        /// </summary>
        public event RoutedEventHandler SyncStart
        {
            add { AddHandler(SyncStartEvent, value); }
            remove { RemoveHandler(SyncStartEvent, value); }
        }

        /// <summary>
        /// The source of the raised event is the control that was clicked, not this window.
        /// </summary>
        private void StartCapturingAll(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SyncStartEvent, sender));
        }

        /// <summary>
        /// Same grid rule as SplitScreen, but it uses the rendered ActualWidth and ActualHeight and
        /// animates each tile's width, height and margin to its slot over one second.
        /// </summary>
        private void DefaultView(object sender, RoutedEventArgs e)
        {
            var canvasRect = new Rect(0, 0, ActualWidth, ActualHeight - 30);
            int col = (int)Math.Floor(Math.Sqrt(_elements.Count));
            int row = col;
            if (col * row < _elements.Count)
            {
                col++;
            }
            if (col * row < _elements.Count)
            {
                row++;
            }
            smallerRects = new Rect[_elements.Count];
            var rows = new Rect[row];
            for (int i = 0; i < row; i++)
            {
                rows[i] = new Rect(canvasRect.X, canvasRect.Y + canvasRect.Height / row * i, canvasRect.Width, canvasRect.Height / row);
            }
            var index = 0;
            for (int i = 0; i < row; i++)
            {
                var currentRow = rows[i];
                for (int j = 0; j < col; j++)
                {
                    var currentSmall = new Rect(currentRow.X + currentRow.Width / col * j, currentRow.Y, currentRow.Width / col, currentRow.Height);
                    if (index < _elements.Count)
                    {
                        smallerRects[index] = currentSmall;
                    }
                    index++;
                }
            }
            for (int i = 0; i < _elements.Count; i++)
            {
                // FillBehavior.Stop drops the animated value when the animation ends, so the
                // property would fall back to its old local value. The Completed handlers below
                // write the To value as the new local value to keep the tile in its slot.
                DoubleAnimation widthAnimation = new DoubleAnimation(_elements[i].Width, smallerRects[i].Width,
                    new Duration(new TimeSpan(0, 0, 0, 1)),
                    FillBehavior.Stop);
                // The target is stored on the timeline so the Completed handler can find which
                // tile the animation belonged to.
                Storyboard.SetTarget(widthAnimation, _elements[i]);
                widthAnimation.Completed += widthAnimation_Completed;
                DoubleAnimation heightAnimation = new DoubleAnimation(_elements[i].Height, smallerRects[i].Height,
                   new Duration(new TimeSpan(0, 0, 0, 1)),
                   FillBehavior.Stop);
                Storyboard.SetTarget(heightAnimation, _elements[i]);
                heightAnimation.Completed += heightAnimation_Completed;
                _elements[i].BeginAnimation(WidthProperty, widthAnimation);
                _elements[i].BeginAnimation(HeightProperty, heightAnimation);
                var thick = new Thickness(smallerRects[i].Left, smallerRects[i].Top, 0, 0);
                ThicknessAnimation marginAnimation = new ThicknessAnimation(_elements[i].Margin, thick, new Duration(new TimeSpan(0, 0, 0, 1)),
                    FillBehavior.Stop);
                Storyboard.SetTarget(marginAnimation, _elements[i]);
                marginAnimation.Completed += marginAnimation_Completed;
                _elements[i].BeginAnimation(MarginProperty, marginAnimation);
            }
            _draggedElement = null;
        }

        /// <summary>
        /// The sender is the animation's clock; its Timeline is the ThicknessAnimation built in
        /// DefaultView, whose To is always set there.
        /// </summary>
        void marginAnimation_Completed(object sender, EventArgs e)
        {
            var target = Storyboard.GetTarget((sender as AnimationClock).Timeline);
            var thick = ((ThicknessAnimation)((AnimationClock)sender).Timeline).To.Value;
            ((MultiViewElement)target).Margin = thick;
        }

        /// <summary>
        /// Copies the finished height animation's To value into the tile as its local Height.
        /// </summary>
        void heightAnimation_Completed(object sender, EventArgs e)
        {
            var target = Storyboard.GetTarget((sender as AnimationClock).Timeline);
            var height = ((DoubleAnimation)((AnimationClock)sender).Timeline).To;
            if (height != null)
            {
                ((MultiViewElement)target).Height = height.Value;
            }
        }

        /// <summary>
        /// Copies the finished width animation's To value into the tile as its local Width.
        /// </summary>
        void widthAnimation_Completed(object sender, EventArgs e)
        {
            var target = Storyboard.GetTarget((sender as AnimationClock).Timeline);
            var width = ((DoubleAnimation)((AnimationClock)sender).Timeline).To;
            if (width != null)
            {
                ((MultiViewElement)target).Width = width.Value;
            }
        }
        /// <summary>
        /// Refills the menu from removedItems on each opening, so restored items drop out and new
        /// removals show; with nothing removed the menu is empty.
        /// </summary>
        private void FillCanvas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            MainContextMenu.Items.Clear();
            foreach (var removedItem in removedItems)
            {
                MainContextMenu.Items.Add(removedItem);
            }
        }

        /// <summary>
        /// Shows the disk-full message owned by this window.
        /// </summary>
        public void ShowDiskFullError()
        {
            CustomMessage.Display(BrinoVio.Properties.Resources.DiskFullError, GetWindow(this));

        }
        /// <summary>
        /// Closes without touching Number, so it keeps its current value, -1 unless a tile set it.
        /// </summary>
        private void ReturnToMain(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Command handler that raises the same SyncStart event as the sync button click.
        /// </summary>
        private void SyncStartStopMethod(object sender, ExecutedRoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SyncStartEvent, sender));
        }

        /// <summary>
        /// Toggles the grid-picker popup, anchoring it to the button each time it opens.
        /// </summary>
        private void RearrangeButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (RearrangePopup.IsOpen)
            {
                RearrangePopup.IsOpen = false;
                return;
            }
            RearrangePopup.PlacementTarget = RearrangeButton;
            RearrangePopup.IsOpen = true;
        }

        /// <summary>
        /// Highlights every cell from the top-left to the hovered cell and shows the choice as
        /// "rows x columns" using 1-based counts. Cells are matched to children by their Grid row
        /// and column attached values.
        /// </summary>
        private void RearrangePopup_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var p = e.GetPosition(PopupGrid);
            if (sender != null)
            {
                var grid = sender as Grid;
                int fRow;
                int fCol;
                GetRowColumn(grid, p, out fRow, out fCol);
                PopupInfoLabel.Content = (fRow + 1) + " x " + (fCol + 1);
                for (int i = 0; i < grid.RowDefinitions.Count; i++)
                {
                    for (int j = 0; j < grid.ColumnDefinitions.Count; j++)
                    {
                        var item = from UIElement children in PopupGrid.Children
                                   where Grid.GetColumn(children) == j && Grid.GetRow(children) == i
                                   select children;
                        var border = item.FirstOrDefault() as Border;
                        if (i <= fRow && j <= fCol)
                        {
                            if (border != null)
                            {
                                border.Background = Brushes.SteelBlue;
                            }
                        }
                        else
                        {
                            if (border != null)
                            {
                                border.Background = Brushes.Snow;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans definitions in order and returns the last index whose start is at or before the
        /// position; the test runs before the width is added, so a point on a boundary belongs to
        /// the later cell. Example: three 20-wide columns and X 45 give column 2. A negative
        /// coordinate or empty definitions give -1; a point past the end gives the last index.
        /// </summary>
        public static void GetRowColumn(Grid @this, Point position, out int row, out int column)
        {
            column = -1;
            double width = 0;
            foreach (ColumnDefinition columnDefinition in @this.ColumnDefinitions)
            {
                if (position.X < width) break;
                column++;
                width += columnDefinition.ActualWidth;
            }

            row = -1;
            double height = 0;
            foreach (RowDefinition rowDefinition in @this.RowDefinitions)
            {
                if (position.Y < height) break;
                row++;
                height += rowDefinition.ActualHeight;
            }
        }

        /// <summary>
        /// Any press in the window closes an open popup, except while this handler is detached over
        /// the rearrange button.
        /// </summary>
        private void NewMultiView_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (RearrangePopup.IsOpen)
            {
                RearrangePopup.IsOpen = false;
            }
        }

        /// <summary>
        /// A click on a cell applies that grid size as 1-based counts and then closes the popup.
        /// </summary>
        private void PopupGrid_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(PopupGrid);
            if (sender != null)
            {
                var grid = sender as Grid;
                int fRow;
                int fCol;
                GetRowColumn(grid, p, out fRow, out fCol);
                RearrangeElements(fRow + 1, fCol + 1);
                if (RearrangePopup.IsOpen)
                {
                    RearrangePopup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Lays the tiles out on a row x column grid of the rendered window, filling slots row by
        /// row. It refuses, with a message, when there are fewer cells than tiles; a pick above or
        /// left of the popup grid gives 0 cells and is refused. Example: 3 tiles on 2 x 3 fill the
        /// first row, and the second row stays empty.
        /// </summary>
        private void RearrangeElements(int row, int column)
        {
            if (_elements.Count > row * column)
            {
                CustomMessage.Display(BrinoVio.Properties.Resources.NumberOfElementsIsWrong, GetWindow(this));
                return;
            }
            var canvasRect = new Rect(0, 0, ActualWidth, ActualHeight - 30);
            smallerRects = new Rect[row * column];
            var rows = new Rect[row];
            for (int i = 0; i < row; i++)
            {
                rows[i] = new Rect(canvasRect.X, canvasRect.Y + canvasRect.Height / row * i, canvasRect.Width, canvasRect.Height / row);
            }
            var index = 0;
            for (int i = 0; i < row; i++)
            {
                var currentRow = rows[i];
                for (int j = 0; j < column; j++)
                {
                    var currentSmall = new Rect(currentRow.X + currentRow.Width / column * j, currentRow.Y, currentRow.Width / column, currentRow.Height);
                    if (index < row * column)
                    {
                        smallerRects[index] = currentSmall;
                    }
                    index++;
                }
            }
            
            // Resize is detached during placement, as in SplitScreen.
            FillCanvas.SizeChanged -= FillCanvas_OnSizeChanged;
            for (int i = 0; i < _elements.Count; i++)
            {
                _elements[i].Width = smallerRects[i].Width;
                _elements[i].Height = smallerRects[i].Height;
                var thick = new Thickness(smallerRects[i].Left, smallerRects[i].Top, 0, 0);
                _elements[i].Margin = thick;
            }
            FillCanvas.SizeChanged += FillCanvas_OnSizeChanged;
        }

        /// <summary>
        /// Detached while the pointer is over the button, so pressing it does not close the popup
        /// before the Click handler toggles it.
        /// </summary>
        private void RearrangeButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            PreviewMouseDown -= NewMultiView_OnPreviewMouseDown;
        }

        /// <summary>
        /// Reattached when the pointer leaves, so clicks elsewhere close the popup again.
        /// </summary>
        private void RearrangeButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            PreviewMouseDown += NewMultiView_OnPreviewMouseDown;
        }

    }
}
