/*
 * Shows the running sources of the caller's tabs side by side as tiles in one mixer scene, and
 * lets the user drag or resize the tiles or double-click one to pick it. SetControlledObject
 * collects the active live or playlist objects and creates the mixer. It adds each object as a
 * stream, asks SplitScreen to build a grid of tile elements, and starts a BackgroundWorker. That
 * worker's WpfPreview loop pulls mixer frames and pushes them as bitmaps into the MultiViewer
 * image. The mouse handlers share the m_* edit fields, which are set on press, used on move and
 * cleared on release or leave. Closing stops the loop and releases the mixer, leaving Number for
 * the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MPLATFORMLib;
using Rect = System.Windows.Rect;

namespace BrinoVio
{

    public partial class MultiViewWindow
    {
        /// <summary>
        /// One entry per tab whose source is active, in the order the streams are added, so
        /// _liveList[i] supplies the tag for scene element i with stream_idx i.
        /// </summary>
        private List<SceneElem> _liveList = new List<SceneElem>();
        /// <summary>
        /// Stays -1 unless a tile is double-clicked; then it holds the TabIndex parsed back out of
        /// that stream's "Stream" + TabIndex name.
        /// </summary>
        public int Number = -1;
        /// <summary>
        /// LiveStream is the live or playlist object whose name becomes the stream URI, TabName
        /// becomes the tile's tagAttr label, and TabIndex builds the stream name.
        /// </summary>
        private struct SceneElem
        {
            public object LiveStream;
            public string TabName;
            public int TabIndex;
        }

        public MultiViewWindow()
        {
            InitializeComponent();
        }

        public MultiViewWindow(MetroWindow parent) : this()
        {
            // Making the parent the Owner keeps this window above it and minimizes it along with
            // it.
            Owner = parent;
        }

        private BackgroundWorker bWorker;
        /// <summary>
        /// WpfPreview loops only while this is true; the Closed handler clears it so the worker can
        /// finish.
        /// </summary>
        private bool IsThread;

        /// <summary>
        /// Set to the mixer itself, so the preview shows the mixer's composed output.
        /// </summary>
        private IMSource previewSource;
        /// <summary>
        /// Counts frames since the last forced collection; WpfPreview forces one on every 8th
        /// frame.
        /// </summary>
        private int garbageCounter;

        /// <summary>
        /// Passed by reference to every SourceFrameGetEx call and reset to 0 whenever a frame
        /// request or conversion throws.
        /// </summary>
        private long previewCookie = 0;

        private MMixerClass _mainMixer;
        private ObservableCollection<TabItem> _tabItems;

        /// <summary>
        /// rootElement and viewElement are children 0 and 1 of the active scene; SplitScreen adds
        /// one video tile per stream to rootElement and a matching entry to viewElement that
        /// targets that tile by id.
        /// </summary>
        private MElement rootElement;
        private MElement viewElement;
        /// <summary>
        /// Element grabbed on mouse press and edited by MouseMove; null means no drag is in
        /// progress.
        /// </summary>
        private MElement m_pEditElement;
        /// <summary>
        /// Element rectangle at press time, in the same 0..1 fractions as the mouse position; every
        /// move recomputes from it plus the total mouse offset rather than adding up small steps.
        /// </summary>
        private RectangleF m_rcOriginal;
        private System.Windows.Point m_ptMouseOriginal;
        /// <summary>
        /// These flags are chosen once per press by which edge, if any, was grabbed, and are all
        /// cleared on button up or mouse leave.
        /// </summary>
        private bool m_bResizingHor;
        private bool m_bResizingVert;
        private bool m_bTopBound;
        private bool m_bLeftBound;
        private bool m_bMoving;

        /// <summary>
        /// Read and set during left or top snapping in MouseMove and reset on button up.
        /// </summary>
        private bool isLeftWidthChanged;
        private bool isTopHeightChanged;

        /// <summary>
        /// Fraction of the image's width or height within which a press counts as grabbing an edge;
        /// on an 800 px wide image that is 8 px.
        /// </summary>
        private double m_dblResizeBorderWidth = 0.01;

        /// <summary>
        /// Set by GoToDefault; after the first call the target_id relinking there is skipped.
        /// </summary>
        private bool isManaged;

        /// <summary>
        /// One-shot timer that restores and activates the window one second after it loads.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Restarted by every mouse move, so its tick only comes after the pointer rests for a
        /// second.
        /// </summary>
        private DispatcherTimer popupTimer;

        /// <summary>
        /// Cancellation is enabled so the Closed handler can stop the loop; only DoWork is attached
        /// here.
        /// </summary>
        private BackgroundWorker CreateBackgroundWorker()
        {
            BackgroundWorker worker = new BackgroundWorker();

            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(previewWorker_DoWork);
            return worker;
        }

        /// <summary>
        /// Each pass calls WpfPreview, which itself loops while IsThread is true, so this outer
        /// loop only comes round again after WpfPreview returns.
        /// </summary>
        private void previewWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // If cancellation was requested before the work started, the result is marked
            // cancelled and the loop below does not run.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }

            while (worker.CancellationPending == false)
            {
                WpfPreview();
                worker.ReportProgress(0, null);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Pulls a frame from the mixer, clones it to ARGB32, copies its pixels into a frozen
        /// BitmapSource and hands that to the UI thread, repeating while IsThread is true.
        /// </summary>
        private void WpfPreview()
        {
            MFrame frame = null;
            while (IsThread)
            {
                if (IsThread)
                {
                    try
                    {
                        
                        try
                        {
                            // Any exception from the request resets the cookie and retries on the
                            // next loop pass.
                            previewSource.SourceFrameGetEx(ref previewCookie, -1, ref frame, 0);
                        }
                        catch
                        {
                            previewCookie = 0;
                            continue;
                        }
                        
                        MFrame dFrame;
                        try
                        {
                            // A null frame retries the loop; a failed clone breaks out and returns
                            // control to previewWorker_DoWork.
                            if (frame != null) frame.FrameClone(out dFrame, eMFrameClone.eMFC_Full, eMFCC.eMFCC_ARGB32); else continue;
                        }
                        catch (Exception)
                        {
                            break;
                        }

                        M_AV_PROPS pvProps;
                        // The properties supply the width, height and row stride used to wrap the
                        // pixel buffer.
                        dFrame.FrameAVPropsGet(out pvProps);

                        int buffersize;
                        long ptr;
                        dFrame.FrameVideoGetBytes(out buffersize, out ptr);

                        var w = pvProps.vidProps.nWidth;
                        // The reported height is taken as an absolute value so a negative height
                        // still gives a positive row count.
                        var h = Math.Abs(pvProps.vidProps.nHeight);

                        // BitmapSource.Create copies the buffer, which is why the frames can be
                        // released below; Bgr32 reads the ARGB32 bytes and ignores alpha, and
                        // nRowBytes is the stride.
                        var bmp = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgr32, null,
                            new IntPtr(ptr), buffersize, pvProps.vidProps.nRowBytes);
                        // Freezing lets a bitmap created on this worker thread be used by the UI
                        // thread.
                        bmp.Freeze();

                        // Invoke is synchronous at Send priority, so the worker waits until the
                        // image has its new source before it fetches the next frame.
                        MultiViewer.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                        {
                            MultiViewer.Source = bmp;
                        }));

                        // Both the clone and the source frame are released on every successful
                        // pass.
                        Marshal.ReleaseComObject(dFrame);
                        Marshal.ReleaseComObject(frame);

                        // For example, after frames 1 to 7 the loop continues, and on frame 8 it
                        // forces GC.Collect and resets the counter to 0.
                        garbageCounter++;
                        if (garbageCounter < 8)
                        {
                            continue;
                        }
                        GC.Collect();
                        garbageCounter = 0;
                    }
                    catch (Exception)
                    {
                        // Any other failure resets the cookie; the loop keeps running while
                        // IsThread is true.
                        previewCookie = 0;
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Returns false when no tab has an active source (the window is closed) or the mixer
        /// cannot be created, and true once the preview worker is started.
        /// </summary>
        public bool SetControlledObject(ObservableCollection<TabItem> mainTab)
        {
            _tabItems = mainTab;
            var index = 0;
            foreach (TabItem tab in _tabItems)
            {
                // Tabs without a Tag are skipped and do not advance index.
                if (tab.Tag != null)
                {
                    // The Tag must be a SendedStructure; any other type makes this cast throw.
                    var structure = (MainWindow.SendedStructure)tab.Tag;
                    eMState state;
                    structure.Live.ObjectStateGet(out state);
                    // A running live source is used first; otherwise the tab's playlist is used if
                    // it is not stopped.
                    if (state == eMState.eMS_Running)
                    {
                        string type, id;
                        int comlibInstance;
                        // The video device type becomes the tile's label.
                        structure.Live.DeviceGet("video", out type, out id, out comlibInstance);

                        var element = new SceneElem
                        {
                            LiveStream = structure.Live,
                            TabName = type,
                            TabIndex = index
                        };

                        _liveList.Add(element);
                        // The index advances for every tagged tab, even one with a stopped
                        // playlist, so TabIndex is the position among tagged tabs; tabs live,
                        // stopped, playing give TabIndex 0 and 2 at list positions 0 and 1.
                        index++;
                    }
                    else
                    {
                        structure.Playlist.ObjectStateGet(out state);

                        if (state != eMState.eMS_Stopped)
                        {
                            string type, id;
                            int comlibInstance;
                            if (structure.Renderer != null)
                            {
                                try
                                {
                                    // The renderer device type labels playlist tiles; when there
                                    // is no renderer or the call throws, the resource text is used
                                    // instead.
                                    structure.Renderer.DeviceGet("renderer", out type, out id, out comlibInstance);
                                }
                                catch (Exception)
                                {
                                    type = Properties.Resources.PlaylistOnlyMode;
                                }
                            }
                            else
                            {
                                type = Properties.Resources.PlaylistOnlyMode;
                            }

                            var element = new SceneElem
                            {
                                LiveStream = structure.Playlist,
                                TabName = type,
                                TabIndex = index
                            };

                            _liveList.Add(element);

                        }
                        index++;
                    }
                }
            }

            // With no active source the window closes and the caller gets false.
            switch (_liveList.Count)
            {
                case 0:
                    Close();
                    return false;
            }
            try
            {
                // Creating the mixer COM object throws when it is not registered, which is
                // reported to the user.
                _mainMixer = new MMixerClass();
            }
            catch (Exception)
            {
                CustomMessage.Display(Properties.Resources.CantMixer + Environment.NewLine +
                                         Properties.Resources.MakeSureRegistered, GetWindow(this));
                return false;
            }

            _mainMixer.PropsSet("_directtake_", "true");
            previewSource = _mainMixer;

            _mainMixer.PropsSet("object::last_scene.load", "0");
            _mainMixer.PropsSet("object::last_scene.save", "0");

            _mainMixer.ObjectStart(null);

            M_VID_PROPS vidProps;
            string strID;

            // Reads the convert format at index 15 of the mixer's list and applies it as the
            // mixer's conversion format.
            _mainMixer.FormatVideoGetByIndex(eMFormatType.eMFT_Convert, 15, out vidProps, out strID);
            _mainMixer.FormatVideoSet(eMFormatType.eMFT_Convert, ref vidProps);

            string sURI;
            foreach (SceneElem elem in _liveList)
            {
                ((IMObject)elem.LiveStream).ObjectNameGet(out sURI);

                MItem item;
                // Each stream is named "Stream" + TabIndex; the double-click handler strips those
                // six letters to recover the index.
                _mainMixer.StreamsAdd("Stream" + elem.TabIndex, null, "mp://" + sURI, "external_process=true", out item, 0);
            }
            // The layout is built after all streams exist because tile i binds to stream index i.
            SplitScreen(_liveList.Count);

            bWorker = CreateBackgroundWorker();
            bWorker.RunWorkerAsync();

            IsThread = true;

            return true;
        }

        /// <summary>
        /// Picks a grid from the square root: count 5 gives floor(sqrt 5) = 2, 2*2 &lt; 5 so
        /// resultRow = 3, then 3*2 &gt;= 5 so resultColumn stays 2. That makes 2 horizontal bands
        /// of 3 cells each, with the 6th cell unused. resultColumn counts bands stacked top to
        /// bottom and resultRow counts cells per band.
        /// </summary>
        public void SplitScreen(int count)
        {
            // Positions are later divided by this rectangle's size, so only its proportions affect
            // the fractions.
            var container = new Rect(0.0, 0.0, Width, Height - 30);

            var sqrtValue = (int)Math.Floor(Math.Sqrt(count));
            var resultColumn = sqrtValue;
            var resultRow = sqrtValue;
            if (resultRow * resultColumn < count)
                resultRow += 1;
            if (resultRow * resultColumn < count)
                resultColumn += 1;

            var itemsMass = new Rect[count];

            var columnMass = new Rect[resultColumn];
            for (int i = 0; i < resultColumn; i++)
            {
                // Each band spans the full width and 1/resultColumn of the height.
                columnMass[i] = new Rect(container.X, container.Y + (container.Height / resultColumn) * i, container.Width, container.Height / resultColumn);
            }

            int index = 0;

            for (int i = 0; i < resultColumn; i++)
            {
                var item = columnMass[i];
                for (int j = 0; j < resultRow; j++)
                {
                    var rowItem = new Rect(item.X + (item.Width / resultRow) * j,
                        item.Y,
                        item.Width / resultRow,
                        item.Height);

                    // Cells beyond count are computed but not stored.
                    if (index < count)
                        itemsMass[index] = rowItem;
                    index++;
                }
            }

            string sceneId = "MultiviewerScene";
            IMElements root;
            // Adds the scene, makes it active, then reads back the active scene's root to reach
            // its child elements.
            _mainMixer.ScenesAdd("", ref sceneId, out root);
            _mainMixer.ScenesActiveSet(sceneId, "");

            
            int activescenecount;
            _mainMixer.ScenesActiveGet(ref sceneId, out activescenecount, out root);

            int elementcount;
            root.ElementsGetCount(out elementcount);

            // The new scene's root is expected to hold at least two children: index 1 is used as
            // viewElement and index 0 as rootElement.
            root.ElementsGetByIndex(1, out viewElement);
            root.ElementsGetByIndex(0, out rootElement);
           
            for (int i = 0; i < itemsMass.Count(); i++)
            {
                // Fractions are written with invariant culture so the attribute string uses '.' as
                // the decimal point.
                var width = (itemsMass[i].Width / container.Width).ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var height = (itemsMass[i].Height / container.Height).ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                double pointWidth = itemsMass[i].Width / container.Width;
                double pointHeight = itemsMass[i].Height / container.Height;
                double pointleft = itemsMass[i].Left / container.Width;
                double pointtop = itemsMass[i].Top / container.Height;

                // Converts the top-left fraction to a centre point with the origin in the middle,
                // x to the right and y upward; in a 2x2 grid cell 0 gives x = -0.5 + 0 + 0.25 =
                // -0.25 and y = 0.5 - 0 - 0.25 = 0.25.
                double pointx = -0.5 + pointleft + pointWidth / 2;
                double pointy = 0.5 - pointtop - pointHeight / 2;

                var mPosX = pointx.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
                var mPosY = pointy.ToString(CultureInfo.InvariantCulture).Replace(",", ".");

                MElement elem;
                // Spaces in the label become ".." because attributes in this string are
                // space-separated; popupTimer_Tick turns them back into spaces.
                rootElement.ElementsAdd("", "video", "pos=center x=" + mPosX + " y=" + mPosY + " w=" + width + " h=" + height + " stream_idx=" + i + " borders=-2" + " tagAttr=" + _liveList[i].TabName.Replace(" ", ".."), out elem, 0);
                string id;
                elem.AttributesStringGet("id", out id);
                // The view entry points at the new tile through "foreground::" plus its id, at the
                // same position and size.
                viewElement.ElementsAdd("", "", "target_id=foreground::" + id + " x=" + mPosX + " y=" + mPosY + " w=" + width + " h=" + height, out elem, 0);
            }
        }

        /// <summary>
        /// A double click picks the tile's source and closes the window; a single click grabs the
        /// element under the pointer for moving or resizing.
        /// </summary>
        private void MultiViewer_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                var clickPos = e.GetPosition(MultiViewer);
                // Mouse positions are turned into 0..1 fractions of the image, the units used for
                // hit tests and element positions.
                var mPosX = clickPos.X / MultiViewer.ActualWidth;
                var mPosY = clickPos.Y / MultiViewer.ActualHeight;
                MElement el;
                _mainMixer.ScenesElementGetByPos(mPosX, mPosY, 0, out el);
                if (el == null) return;
                string id;
                el.AttributesStringGet("stream_idx", out id);
                string idName;
                MItem item;
                // The tile's stream_idx finds the stream, whose name "StreamN" gives N; for
                // example "Stream2" gives Number 2.
                _mainMixer.StreamsGetByIndex(Convert.ToInt32(id, CultureInfo.InvariantCulture), out idName, out item);
                Number = Convert.ToInt32(idName.Substring(6), CultureInfo.InvariantCulture);
                Close();

                return;
            }

            var pos = e.GetPosition(MultiViewer);

            var x = pos.X / MultiViewer.ActualWidth;
            var y = e.GetPosition(MultiViewer).Y / MultiViewer.ActualHeight;

            MElement element = null;
            _mainMixer.ScenesElementGetByPos(x, y, 0, out element);
            if (element == null) return;
            m_pEditElement = element;

            try
            {
                double elementX;
                double elementY;
                double elementWidth;
                double elementHeight;
                // The element's absolute position is compared directly with the mouse fractions
                // below, so both are in 0..1 units.
                m_pEditElement.ElementAbsolutePosGet(out elementX, out elementY, out elementWidth, out elementHeight);
                m_rcOriginal.X = (float)elementX;
                m_rcOriginal.Y = (float)elementY;
                m_rcOriginal.Width = (float)elementWidth;
                m_rcOriginal.Height = (float)elementHeight;
                m_ptMouseOriginal = new System.Windows.Point(x, y);

                // Edges are tested left, right, top, bottom, and the first match wins, so a press
                // near a corner resizes horizontally.
                if (Math.Abs(x - elementX) < m_dblResizeBorderWidth)
                {
                    Cursor = Cursors.SizeWE;
                    m_bResizingHor = true;
                    m_bLeftBound = true;
                }
                else if (Math.Abs(x - elementX - elementWidth) < m_dblResizeBorderWidth)
                {
                    Cursor = Cursors.SizeWE;
                    m_bResizingHor = true;
                }
                else if (Math.Abs(y - elementY) < m_dblResizeBorderWidth)
                {
                    Cursor = Cursors.SizeNS;
                    m_bResizingVert = true;
                    m_bTopBound = true;
                }
                else if (Math.Abs(y - elementY - elementHeight) < m_dblResizeBorderWidth)
                {
                    Cursor = Cursors.SizeNS;
                    m_bResizingVert = true;
                }
                else
                {
                    Cursor = Cursors.Arrow;
                    m_bMoving = true;
                }
                m_pEditElement.ElementReorder(10000);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the preview loop, cancels the worker, and closes and releases the mixer. All of
        /// this is inside one try with an empty catch, so a failure skips the remaining steps.
        /// </summary>
        private void MetroWindow_Closed_1(object sender, EventArgs e)
        {
            try
            {
                // Clearing IsThread ends WpfPreview's loop, and CancelAsync then ends
                // previewWorker_DoWork's loop.
                IsThread = false;
                bWorker.CancelAsync();
                bWorker.Dispose();
                bWorker = null;

                _liveList.Clear();
                _liveList = null;
                _mainMixer.ObjectClose();
                Marshal.ReleaseComObject(_mainMixer);
                GC.Collect();
            }
            catch
            { }
        }

        /// <summary>
        /// Restarts the popup delay, then either applies a drag or resize to the grabbed element,
        /// or sets the hover cursor for the element under the pointer.
        /// </summary>
        private void MultiViewer_OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var posX = e.GetPosition(MultiViewer).X / MultiViewer.ActualWidth;
            var posY = e.GetPosition(MultiViewer).Y / MultiViewer.ActualHeight;

            // Turning the timer off and on restarts its one-second interval, so the label popup
            // waits until the pointer stops.
            popupTimer.IsEnabled = false;
            FloatPopup.IsOpen = false;

            popupTimer.IsEnabled = true;

            if (m_pEditElement != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    var mPosX = e.GetPosition(MultiViewer).X;
                    var mPosY = e.GetPosition(MultiViewer).Y;

                    var borderWidth = (int)(MultiViewer.ActualWidth * m_dblResizeBorderWidth);
                    var borderHeight = (int)(MultiViewer.ActualHeight * m_dblResizeBorderWidth);

                    // While the button is held, reaching the 1% band along any edge of the image
                    // ends the drag; only m_pEditElement and m_bMoving are cleared here.
                    if ((mPosX >= 0) && (mPosX <= borderWidth) ||
                        (mPosX >= MultiViewer.ActualWidth - borderWidth) && (mPosX <= MultiViewer.ActualWidth) ||
                        (mPosY >= 0) && (mPosY <= borderHeight) ||
                        (mPosY >= MultiViewer.ActualHeight - borderHeight) && (mPosY <= MultiViewer.ActualHeight))
                    {
                        m_pEditElement = null;
                        m_bMoving = false;
                        return;
                    }
                }
                // Starting from the press-time rectangle means the new position is the original
                // plus the total offset since the press.
                var rect = m_rcOriginal;

                if (m_bMoving)
                {
                    Cursor = Cursors.SizeAll;

                    // Snaps within 0.02 of either side: X 0.3, width 0.25 and an offset of +0.43
                    // gives a right edge of 0.98, which is within 0.02 of 1, so X becomes 0.75.
                    rect.X = (float)(rect.X + posX - m_ptMouseOriginal.X);
                    if (Math.Abs(rect.X) <= 0.020)
                        rect.X = 0;
                    if (Math.Abs(rect.X + rect.Width - 1) <= 0.020)
                        rect.X = (float)1 - rect.Width;

                    rect.Y = (float)(rect.Y + posY - m_ptMouseOriginal.Y);
                    if (Math.Abs(rect.Y) <= 0.020)
                        rect.Y = 0;
                    if (Math.Abs(rect.Y + rect.Height - 1) <= 0.020)
                        rect.Y = (float)1 - rect.Height;

                }

                else
                {
                    double x;
                    double y;
                    double width;
                    double height;

                    // The live position supplies the values for the axis that is not being
                    // resized.
                    m_pEditElement.ElementAbsolutePosGet(out x, out y, out width, out height);

                    if (m_bResizingHor)
                    {
                        Cursor = Cursors.SizeWE;
                        if (m_bLeftBound)
                        {
                            // Dragging the left edge moves X by the offset and shrinks the width
                            // by the same amount, so the right edge stays put. With X 0.2, width
                            // 0.3 and offset -0.19, X is 0.01 and snaps to 0. The width becomes
                            // 0.31, then 0.5, so the right edge stays at 0.5.
                            rect.X = (float)(rect.X + posX - m_ptMouseOriginal.X);
                            if (Math.Abs(rect.X) <= 0.015)
                            {
                                if (!isLeftWidthChanged) rect.Width = (float)(rect.Width + rect.X);
                                isLeftWidthChanged = true;
                                rect.X = 0;
                            }
                            isLeftWidthChanged = false;

                            rect.Width = (float)(rect.Width - (posX - m_ptMouseOriginal.X));
                        }
                        else
                        {
                            // Dragging the right edge grows the width by the offset and snaps the
                            // right edge to 1 when it comes within 0.015.
                            rect.Width = (float)(rect.Width + posX - m_ptMouseOriginal.X);
                            if (Math.Abs(rect.X + rect.Width - 1) <= 0.015)
                                rect.Width = (float)1 - rect.X;
                        }
                        rect.Y = (float)y;
                        rect.Height = (float)height;
                        width = rect.Width;
                    }
                    if (m_bResizingVert)
                    {
                        Cursor = Cursors.SizeNS;
                        if (m_bTopBound)
                        {
                            // Dragging the top edge works like the left edge above, on Y and
                            // height.
                            rect.Y = (float)(rect.Y + posY - m_ptMouseOriginal.Y);
                            if (Math.Abs(rect.Y) <= 0.015)
                            {
                                if (!isTopHeightChanged) rect.Height = (float)(rect.Height + rect.Y);
                                isTopHeightChanged = true;
                                rect.Y = 0;
                            }
                            isTopHeightChanged = false;

                            rect.Height = (float)(rect.Height - (posY - m_ptMouseOriginal.Y));
                        }
                        else
                        {
                            rect.Height = (float)(rect.Height + posY - m_ptMouseOriginal.Y);
                            if (Math.Abs(rect.Y + rect.Height - 1) <= 0.015)
                                rect.Height = (float)1 - rect.Y;
                        }
                        rect.X = (float)x;
                        rect.Width = (float)width;
                    }
                }
                // The computed rectangle is written back on every move while an element is
                // grabbed.
                m_pEditElement.ElementAbsolutePosSet(rect.X, rect.Y, rect.Width, rect.Height);
                return;
            }

            MElement elementHor = null;
            // With nothing under the pointer the cursor returns to an arrow.
            _mainMixer.ScenesElementGetByPos(posX, posY, 0, out elementHor);
            if (elementHor == null)
            {
                Cursor = Cursors.Arrow;
                return;
            }
            
            try
            {
                double ex;
                double ey;
                double ewidth;
                double eheight;
                elementHor.ElementAbsolutePosGet(out ex, out ey, out ewidth, out eheight);

                // The hover cursor shows which action a press here would choose, using the same
                // edge tests as MultiViewer_MouseDown.
                if (Math.Abs(posX - ex) < m_dblResizeBorderWidth || (Math.Abs(posX - ex - ewidth) < m_dblResizeBorderWidth))
                {
                    Cursor = Cursors.SizeWE;
                }
                else if (Math.Abs(posY - ey) < m_dblResizeBorderWidth || (Math.Abs(posY - ey - eheight) < m_dblResizeBorderWidth))
                {
                    Cursor = Cursors.SizeNS;
                }
                else
                {
                    Cursor = Cursors.SizeAll;
                }
            }
            catch (Exception)
            {
                return;
            }

        }

        /// <summary>
        /// Releasing the button ends any drag or resize and clears all edit state.
        /// </summary>
        private void MultiViewer_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            Cursor = Cursors.Arrow;
            m_pEditElement = null;

            isLeftWidthChanged = false;
            isTopHeightChanged = false;

            m_bMoving = false;
            m_bResizingHor = false;
            m_bResizingVert = false;
            m_bLeftBound = false;
            m_bTopBound = false;
        }

        /// <summary>
        /// Invokes "select" on viewElement. On the first call it also relinks each view entry i to
        /// the id of tile i, and on every call it serialises the mixer state to a string.
        /// </summary>
        private void GoToDefault(object sender, RoutedEventArgs e)
        {
            viewElement.ElementInvoke("select", "true", 1);
            if (!isManaged)
            {
                int count;
                rootElement.ElementsGetCount(out count);

                for (int i = 0; i < count; i++)
                {
                    MElement elem;
                    rootElement.ElementsGetByIndex(i, out elem);
                    string id;
                    elem.AttributesStringGet("id", out id);
                    viewElement.ElementsGetByIndex(i, out elem);
                    elem.AttributesStringSet("target_id", "foreground::" + id);
                }
            }
            isManaged = true;
            string xml;
            _mainMixer.PersistSaveToString("", out xml, "");
        }

        /// <summary>
        /// Leaving the image drops the grabbed element and its flags, and hides the popup and stops
        /// its timer.
        /// </summary>
        private void MultiViewer_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
            m_pEditElement = null;
            m_bMoving = false;
            m_bResizingHor = false;
            m_bResizingVert = false;
            m_bLeftBound = false;
            m_bTopBound = false;

            FloatPopup.IsOpen = false;
            popupTimer.IsEnabled = false;
        }

        /// <summary>
        /// Both timers are created here; only the restore timer is started, while popupTimer is
        /// started by mouse moves.
        /// </summary>
        private void MultiViewWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            timer = new DispatcherTimer();
            // TimeSpan(0,0,0,1) is 0 days, 0 hours, 0 minutes and 1 second.
            timer.Interval = new TimeSpan(0,0,0,1);
            timer.Tick += timer_Tick;
            timer.Start();

            popupTimer = new DispatcherTimer();
            popupTimer.Interval = new TimeSpan(0,0,0,1);
            popupTimer.Tick += popupTimer_Tick;
        }

        /// <summary>
        /// Shows the tagAttr label of the element under the pointer, or hides the popup if there is
        /// none; it then disables itself so it fires once per pause.
        /// </summary>
        private void popupTimer_Tick(object sender, EventArgs e)
        {
            var pos = Mouse.GetPosition(MultiViewer);

            var posX = pos.X / MultiViewer.ActualWidth;
            var posY = Mouse.GetPosition(MultiViewer).Y / MultiViewer.ActualHeight;

            MElement element = null;
            _mainMixer.ScenesElementGetByPos(posX, posY, 0, out element);
            if (element != null)
            {
                string id;
                element.AttributesStringGet("tagAttr", out id);
                // Clearing the local IsOpen value before setting it again lets the popup reopen.
                FloatPopup.ClearValue(Popup.IsOpenProperty);
                ToolLabel.Content = id.Replace("..", " ");
                FloatPopup.IsOpen = true;
            }
            else
            {
                ToolLabel.Content = "";
                FloatPopup.IsOpen = false;
            }
            popupTimer.IsEnabled = false;
        }

        /// <summary>
        /// Runs once: it un-minimizes the window, stops and drops the timer, and brings the window
        /// to the front.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;

            timer.Stop();
            timer = null;

            Activate();
        }

        /// <summary>
        /// Closing here triggers MetroWindow_Closed_1, which stops the preview and releases the
        /// mixer.
        /// </summary>
        private void CloseThis(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Close();
        }
     }
}
