/*
 * Shows one media source as a tile in a multiview grid: a preview picture, audio meters, a
 * timecode, a status text and either playback buttons for a playlist or capture buttons for a live
 * source. SetControlledObject must run first. It stores the source and its writer, starts the
 * preview object, picks the button panel from the source's runtime type name, starts a background
 * loop that pulls frames, and starts a 100 ms timer that refreshes the status text. UpdateSize
 * then binds the preview to the panel's window handle, and Disable stops the preview, the timer
 * and the loop. The frame loop writes the props and time fields and then hands them to the UI
 * thread through the Dispatcher. The OpenTab and RemoveElem routed events bubble up so that the
 * parent can react to a double click or to the remove button.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Shapes;

using Microsoft.Win32;
using MPLATFORMLib;
using BrinoVio.Properties;

using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Button = System.Windows.Controls.Button;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Size = System.Drawing.Size;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;
using Path = System.Windows.Shapes.Path;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for MultiViewElement.xaml
    /// </summary>
    public partial class MultiViewElement
    {
        /// <summary>
        /// Manual-reset handle that is set after each progress-driven meter update; once set it
        /// stays signalled until something resets it.
        /// </summary>
        EventWaitHandle m_hDone = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Renders the source into PreviewPanel; created in SetControlledObject, attached in
        /// UpdateSize and closed in Disable.
        /// </summary>
        private MPreviewClass previewTest;

        /// <summary>
        /// Cast on demand to IMPlaylist, IMFile, IMSource or IMObject depending on the action, so a
        /// button that does not fit the source's kind throws an invalid cast.
        /// </summary>
        private object source;
        /// <summary>
        /// Holds the full runtime type name; every panel, timer and animation branch compares it to
        /// "MPLATFORMLib.MPlaylistClass" or "MPLATFORMLib.MLiveClass", and it stays null when no
        /// source is given.
        /// </summary>
        private string type;
        private MWriterClass pCapture;

        private DispatcherTimer statusTimer;

        Thread wpfThread;

        /// <summary>
        /// Index into MainWindow._tabItems, used to find this tile's tab for the capture
        /// destination and for the settings dialog.
        /// </summary>
        public int tabIndex;
        public string tabHeader;

        #region Events

        /// <summary>
        /// Raised on double click with the clicked element as the event source; it bubbles, so any
        /// ancestor can handle it.
        /// </summary>
        public event RoutedEventHandler OpenTab
        {
            add { AddHandler(OpenTabEvent, value); }
            remove { RemoveHandler(OpenTabEvent, value); }
        }
        public static readonly RoutedEvent OpenTabEvent = EventManager.RegisterRoutedEvent
            ("OpenTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiViewElement));

        /// <summary>
        /// Raised by the remove button; it bubbles like OpenTab.
        /// </summary>
        public event RoutedEventHandler RemoveElem
        {
            add { AddHandler(RemoveElemEvent, value); }
            remove { RemoveHandler(RemoveElemEvent, value); }
        }
        public static readonly RoutedEvent RemoveElemEvent = EventManager.RegisterRoutedEvent
            ("RemoveElem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiViewElement));

        #endregion

        public bool Master;

        /// <summary>
        /// Format, video and audio configuration text appended to the capture status; it stays
        /// empty until a capture has been started from this tile.
        /// </summary>
        private string captureConfiguration = "";

        BackgroundWorker thread = null;
        /// <summary>
        /// Passed by ref to SourceFrameGetEx on each frame request; reset to 0 whenever a request
        /// or frame read fails.
        /// </summary>
        long previewCookie = 0;
        /// <summary>
        /// Loop flag for WpfPreview; the worker exits only when Disable clears it.
        /// </summary>
        bool IsThreadStart = false;
        int garbageCounter = 0;

        public MultiViewElement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order here matters: the preview starts on the source before the worker begins asking
        /// that source for frames.
        /// </summary>
        public void SetControlledObject(Object sourceObject, MWriterClass capture, string tabName, int tabInd)
        {
            previewTest = new MPreviewClass();
            AudioMeterrr.DisableLabels();
            tabIndex = tabInd;
            source = sourceObject;
            pCapture = capture;
            if (source != null)
            {
                type = source.GetType().ToString();
                previewTest.ObjectStart(source);
            }

            // A source of any other type leaves both panels as the XAML declares them, and the
            // status timer then shows nothing.
            if (type == "MPLATFORMLib.MPlaylistClass")
            {
                PlaybackStackPanel.Visibility = Visibility.Visible;
                CaptureStackPanel.Visibility = Visibility.Hidden;
            }
            if (type == "MPLATFORMLib.MLiveClass")
            {
                CaptureStackPanel.Visibility = Visibility.Visible;
                PlaybackStackPanel.Visibility = Visibility.Hidden;
            }

            // DoWork runs WpfPreview on a pool thread until IsThreadStart turns false; CancelAsync
            // alone does not end that loop.
            thread = new BackgroundWorker();
            thread.WorkerSupportsCancellation = true;
            thread.WorkerReportsProgress = true;
            thread.ProgressChanged += new ProgressChangedEventHandler(thread_ProgressChanged);
            thread.DoWork += new DoWorkEventHandler(thread_DoWork);
            thread.RunWorkerAsync();
            IsThreadStart = true;

            statusTimer = new DispatcherTimer();
            // 100 ms, so the status text refreshes about ten times a second.
            statusTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            statusTimer.Tick += statusTimer_Tick;
            statusTimer.Start();

            TabNameLabel.Content = tabName;
            tabHeader = tabName;
        }

        public void SetImagePreview(WriteableBitmap mixerBitmap, System.Windows.Int32Rect rect)
        {
        }

        M_TIME frameTime;
        private bool timeget;
        M_TIME time;
        private Delegate methodDelegate;
        private M_AV_PROPS props;
        BitmapSource bmp;

        /// <summary>
        /// Runs on the UI thread for reported progress, repeats the meter and timecode update done
        /// in WpfPreview, then signals m_hDone.
        /// </summary>
        void thread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            AudioMeterrr.UpdateMeters(props, false, true);

            // Each field is padded to two digits, so 1 h 2 min 3 s frame 4 shows as 01:02:03:04.
            Timecode.Text = time.tcFrame.nHours.ToString("D2") + ":" + time.tcFrame.nMinutes.ToString("D2") + ":" + time.tcFrame.nSeconds.ToString("D2") + ":" + time.tcFrame.nFrames.ToString("D2");

            m_hDone.Set();
        }

        /// <summary>
        /// Forces a decimal string to exactly nPeriod digits after the last dot, truncating without
        /// rounding. With nPeriod 3: "12.34567" has five decimals, so it becomes Substring(0, 6) =
        /// "12.345"; "1.5" is padded to "1.500"; "7" gets a dot and then "7.000"; null yields "0".
        /// </summary>
        string DblStrTrim(string str, int nPeriod)
        {
            if (str == null) return "0";

            int nDot = str.LastIndexOf('.');
            int nCountPeriod = nDot >= 0 ? str.Length - nDot - 1 : 0;

            if (nCountPeriod > nPeriod) return str.Substring(0, nDot + nPeriod + 1);

            if (nDot < 0) str += ".";
            for (int i = nCountPeriod; i < nPeriod; i++) str += "0";

            return str;
        }

        /// <summary>
        /// Polls the source or the writer on the UI thread and rebuilds StatusLabel; CaptureStop
        /// also calls it directly with null arguments.
        /// </summary>
        void statusTimer_Tick(object sender, EventArgs e)
        {
            if (type == "MPLATFORMLib.MPlaylistClass")
            {
                double cookie_pos;//timepos of the current item in the playlist

                int index;
                int nextIndex;
                string cookieGuid = null;//cookie of the current item in playlist
                double playListPosition;//playlist time position, seconds
                double duration = 0;
                int count;
                double playlistDuration;//total play-list duration
                ((IMPlaylist)source).PlaylistGetCount(out count, out playlistDuration);
                // With an empty playlist, cookieGuid stays null and the item duration stays 0.
                if (count > 0)
                {
                    MItem item;
                    try
                    {
                        ((IMPlaylist)source).PlaylistGetByIndex(-1, out cookie_pos, out cookieGuid, out item);
                        item.ItemPlayTimeGet(out duration);
                    }
                    catch (Exception)
                    {
                        cookieGuid = Properties.Resources.NoItem;
                        duration = 0;
                    }
                }
                ((IMPlaylist)source).PlaylistPosGet(out index, out nextIndex, out cookie_pos, out playListPosition);
                // Three lines: a header, the playlist position over its total, and the current
                // item's name with its position over its play time.
                StatusLabel.Content = Properties.Resources.MVPlaylist +
                    Environment.NewLine + MHelpers.PosToString(playListPosition) + " / " + MHelpers.PosToString(playlistDuration) + //total duration
                    Environment.NewLine + Properties.Resources.MVCurItem + cookieGuid +
                    " " + MHelpers.PosToString(cookie_pos) + //item time position
                    " / " + MHelpers.PosToString(duration); //item play time
            }
            if (type == "MPLATFORMLib.MLiveClass")
            {
                // All writer calls share one try block, so any failure leaves the previous status
                // text and button colour on screen.
                MPLATFORMLib.eMState state = new MPLATFORMLib.eMState();
                try
                {
                    pCapture.ObjectStateGet(out state);
                    string s = " " +
                        Properties.Resources.WSState + MHelpers.StateToString(state)
                        + captureConfiguration;

                    string writerName;
                    pCapture.WriterNameGet(out writerName);
                    s += Environment.NewLine + " " + Properties.Resources.WSDestination + writerName + " ";
                    string frame, videoTime;
                    string asamp, avt;// audio_samples, audio_time, 
                    string breaks;
                    // The writer returns these statistics as strings; the two times are cut to
                    // three decimals by DblStrTrim.
                    pCapture.PropsGet("stat::last::frames", out frame);
                    pCapture.PropsGet("stat::last::video_time", out videoTime);

                    pCapture.PropsGet("stat::breaks", out breaks);

                    s += "  " + Properties.Resources.WSFrames + frame + " " + Properties.Resources.WSBreaks + " " + breaks + " " + Properties.Resources.WSVideoTime + " " + DblStrTrim(videoTime, 3) + " ";
                    pCapture.PropsGet("stat::last::samples", out asamp);
                    pCapture.PropsGet("stat::last::audio_time", out avt);

                    s += Environment.NewLine
                        + " " + Properties.Resources.WSSamples + asamp
                        + " " + Properties.Resources.WSAudioTime + DblStrTrim(avt, 3) + " ";
                    StatusLabel.Content = Properties.Resources.WSCapturing + s;
                    // The start button shows yellow when paused, red while running and the
                    // IconFiller resource brush in every other state.
                    switch (state)
                    {
                        case eMState.eMS_Paused:
                            ((Path)CaptureStart.Content).Fill = Brushes.Yellow;
                            break;
                        case eMState.eMS_Running:
                            ((Path)CaptureStart.Content).Fill = Brushes.Red;
                            break;
                        default:
                            ((Path)CaptureStart.Content).Fill = (Brush)FindResource("IconFiller");
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void thread_DoWork(object sender, DoWorkEventArgs e)
        {
            WpfPreview();
        }

        /// <summary>
        /// Each pass asks the source for a frame using previewCookie. A failed request resets the
        /// cookie and retries at once, after the loop re-checks IsThreadStart. Dispatcher.Invoke is
        /// synchronous, so the next frame cannot overwrite props and time before the UI thread has
        /// drawn them. The loop has no delay of its own, so its pace depends on how long
        /// SourceFrameGetEx waits for a frame.
        /// </summary>
        private void WpfPreview()
        {
            while (IsThreadStart)
            {
                try
                {
                    MFrame frame = null;
                    try
                    {
                        ((IMSource)source).SourceFrameGetEx(ref previewCookie, -1, ref frame, 0);
                    }
                    catch
                    {
                        previewCookie = 0;
                        continue;
                    }

                    frame.FrameAVPropsGet(out props);
                    frame.FrameTimeGet(out time);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        AudioMeterrr.UpdateMeters(props, false, true);
                        Timecode.Text = time.tcFrame.nHours.ToString("D2") + ":" + time.tcFrame.nMinutes.ToString("D2") + ":" + time.tcFrame.nSeconds.ToString("D2") + ":" + time.tcFrame.nFrames.ToString("D2");
                    }));


                    // Releases the frame's COM wrapper right away, so that frames are not held
                    // until garbage collection.
                    Marshal.ReleaseComObject(frame);
                }
                catch (Exception)
                {
                    // Any failure while reading the frame or updating the UI resets the cookie and
                    // the loop goes on.
                    previewCookie = 0;
                }
            }
        }

        /// <summary>
        /// The preview is closed and the timer stopped before the loop flag is cleared. The worker
        /// ends after its current pass, and thread is then null, so this is meant to follow a
        /// single SetControlledObject.
        /// </summary>
        public void Disable()
        {
            previewTest.ObjectClose();
            statusTimer.Stop();

            IsThreadStart = false;
            thread.CancelAsync();
            thread.Dispose();
            thread = null;

            previewCookie = 0;
        }

        /// <summary>
        /// Same update as the body that WpfPreview invokes; it touches controls, so it must run on
        /// the UI thread.
        /// </summary>
        void UpdateMetersAndTimecode()
        {
            AudioMeterrr.UpdateMeters(props, false, true);
            Timecode.Text = time.tcFrame.nHours.ToString("D2") + ":" + time.tcFrame.nMinutes.ToString("D2") + ":" +
                            time.tcFrame.nSeconds.ToString("D2") + ":" + time.tcFrame.nFrames.ToString("D2");
        }

        #region GUI

        private void UserControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OpenTabEvent, sender));
        }

        /// <summary>
        /// Exceptions are swallowed, so an invalid cast on a non-playlist source or a failed
        /// playlist call does nothing visible.
        /// </summary>
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoNext(1);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Moves p items and wraps once past either end. With count 5: index 4 and p 1 gives 0, and
        /// index 0 and p −1 gives 4. Only the overflow side is reset, so index 3 and p 3 lands on 0
        /// rather than 1.
        /// </summary>
        public void GoNext(int p)
        {
            int index;
            int nextIndex;
            double itemPos;
            double playlistPos;
            int count;
            double playlistDuration;
            ((IMPlaylist)source).PlaylistPosGet(out index, out nextIndex, out itemPos, out playlistPos);
            ((IMPlaylist)source).PlaylistGetCount(out count, out playlistDuration);

            int newIndex = index + p;
            if (index + p >= count)
            {
                newIndex = 0;
            }
            if (index + p < 0)
            {
                newIndex = count - 1;
            }
            ((IMPlaylist)source).PlaylistPosSet(newIndex, 0, 0);
        }

        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoNext(-1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The rate goes back to 1 before starting, so Play also leaves fast forward or rewind.
        /// </summary>
        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            ((IMFile)source).FileRateSet(1);
            ((IMFile)source).FilePlayStart();
        }

        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            ((IMFile)source).FilePlayPause(0.0);
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Stops file playback and then tries to move the playlist back to index 0; that move is
        /// ignored if it throws.
        /// </summary>
        public void Stop()
        {
            ((IMFile)source).FilePlayStop(0.0);
            try
            {
                ((IMPlaylist)source).PlaylistPosSet(0, 0, 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts playback if it is not already running, then plays at double speed; Rwd below uses
        /// −2 and Play restores 1.
        /// </summary>
        private void ButtonFwd_Click(object sender, RoutedEventArgs e)
        {
            eMState state;
            ((IMObject)source).ObjectStateGet(out state);
            if (state != eMState.eMS_Running)
                ((IMFile)source).FilePlayStart();
            ((IMFile)source).FileRateSet(2);
        }

        private void ButtonRwd_Click(object sender, RoutedEventArgs e)
        {
            eMState state;
            ((IMObject)source).ObjectStateGet(out state);
            if (state != eMState.eMS_Running)
                ((IMFile)source).FilePlayStart();
            ((IMFile)source).FileRateSet(-2);
        }

        /// <summary>
        /// Branches on the writer state. When paused, it restarts the writer on the source. When
        /// running, it calls WriterNameSet with empty values. Otherwise it chooses a file, avoids
        /// name clashes, and starts a new capture.
        /// </summary>
        private void CaptureStart_Click(object sender, RoutedEventArgs e)
        {
            eMState state = new eMState();
            pCapture.ObjectStateGet(out state);
            if (state == eMState.eMS_Paused)
            {
                pCapture.ObjectStart(source);
                captureConfiguration = GetWriterConfString();
            }
            else if (state == eMState.eMS_Running)
            {
                pCapture.WriterNameSet("", "");
            }
            else
            {
                // If the tab content is not a GeneralControl, gc is null and the destination stays
                // empty, so the save dialog opens.
                GeneralControl gc = MainWindow._tabItems[tabIndex].Content as GeneralControl;
                string destination = string.Empty;
                string fileName = string.Empty;
                string s;
                IMAttributes data;
                // s receives the format name and data its attributes; both feed the dialog filter
                // below.
                pCapture.ConfigGet("format", out s, out data);
                if (gc != null)
                {
                    destination = gc.GetDestination();
                }
                if (string.IsNullOrEmpty(destination))
                {
                    SaveFileDialog saveWriterFile = new SaveFileDialog();
                    // The overwrite prompt stays on unless the IsRenaming setting is exactly the
                    // string "False".
                    saveWriterFile.OverwritePrompt = MainWindow.MainSettings.IsRenaming != "False";
                    int cat;
                    string ext;
                    data.AttributesHave("extensions", out cat, out ext);
                    if (ext == null)
                    {
                        saveWriterFile.Filter =
                            "MPEG-4 Files (*.mp4)|*.mp4|MOV Files (*.mov)|*.mov|MXF Files (*.mxf)|*.mxf|MPEG-2 Files (*.mpg)|*.mpg|MPEG-2 TS Files (*.ts)|*.ts|MKV Files (*.mkv)|*.mkv|WebM Files (*.webm)|*.webm|AVI Files (*.avi)|*.avi|All Files (*.*)|*.*";
                    }
                    else
                    {
                        // For example, extensions "mp4,mov" give "*.mp4;*.mov", and the filter
                        // reads "<format> Files (*.mp4;*.mov)|*.mp4;*.mov|All Files (*.*)|*.*".
                        string[] extArr = ext.Split(',');
                        var extString = "";
                        foreach (var s1 in extArr)
                        {
                            if (extString.Length > 0)
                            {
                                extString += ";*." + s1;
                            }
                            else
                            {
                                extString = "*." + s1;
                            }
                        }
                        saveWriterFile.Filter = s + " Files (" + extString + ")|" + extString + "|All Files (*.*)|*.*";
                    }
                    // Cancelling the dialog returns without touching the writer.
                    if (saveWriterFile.ShowDialog() == true)
                        fileName = saveWriterFile.FileName;
                    else
                        return;
                }
                else
                {
                    fileName = destination;
                }

                string lpath;


                // Looks for a free name by adding a counter: if clip.mp4 exists it tries
                // clip(1).mp4, then clip(2).mp4, and so on. A path the Path methods reject shows
                // the WrongDestination message and aborts.
                int jump = 1;
                try
                {
                    string withoutExtention = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    string extension = System.IO.Path.GetExtension(fileName);
                    string directoryName = System.IO.Path.GetDirectoryName(fileName);
                    lpath = fileName;
                    while (File.Exists(lpath))
                    {
                        string tempFileName = string.Format("{0}({1})", withoutExtention, jump++);
                        if (directoryName != null) lpath = System.IO.Path.Combine(directoryName, tempFileName + extension);
                    }
                }
                catch (Exception)
                {
                    CustomMessage.Display(Properties.Resources.WrongDestination, true, Window.GetWindow(this));
                    return;
                }

                // When renaming is off and the chosen file exists, the user is asked. OK
                // overwrites the original name, and any other answer aborts; otherwise the
                // numbered name from above is used.
                if (File.Exists(fileName.Trim()) && MainWindow.MainSettings.IsRenaming == "False")
                {
                    var chk = new System.Windows.Controls.CheckBox();
                    if (CustomMessage.Display(Properties.Resources.CCExistedFile, Properties.Resources.FileExist, chk, true, Window.GetWindow(this)) == MessageBoxResult.OK)
                    {
                        lpath = fileName;
                    }
                    else
                    {
                        return;
                    }
                }

                try
                {
                    string conf;

                    int isnetwork = 0;
                    try
                    {
                        IMAttributes attr;
                        pCapture.ConfigGet("format", out s, out attr);
                        attr.AttributesBoolGet("network", ref isnetwork);
                    }
                    catch (Exception)
                    {

                    }
                    // The full configuration string is read and passed with the file name before
                    // ObjectStart, so the writer starts with that target and those settings.
                    pCapture.ConfigGetAll(1, out conf);
                    pCapture.WriterNameSet(lpath, conf);
                    pCapture.ObjectStart(source);
                    captureConfiguration = GetWriterConfString();
                }
                catch (Exception)
                {

                    // The error names the file as chosen, not any numbered name derived from it.
                    CustomMessage.Display(Properties.Resources.StartCaptureError + " '" + fileName + "'", true, Window.GetWindow(this));
                }
            }
        }

        /// <summary>
        /// Joins the format, video and audio configuration names with a leading space; names A, B
        /// and C give " A B C".
        /// </summary>
        private string GetWriterConfString()
        {
            string conf = " ";
            string s;
            IMAttributes attr;
            pCapture.ConfigGet("format", out s, out attr);
            conf += s + " ";
            pCapture.ConfigGet("format::video", out s, out attr);
            conf += s + " ";
            pCapture.ConfigGet("format::audio", out s, out attr);
            conf += s;
            return conf;
        }

        private void CapturePause_Click(object sender, RoutedEventArgs e)
        {
            pCapture.WriterSkip(0);
        }

        /// <summary>
        /// Closes the writer and then calls the tick handler at once, so the status and button
        /// colour update without waiting up to 100 ms.
        /// </summary>
        private void CaptureStop_Click(object sender, RoutedEventArgs e)
        {
            string filename = "";
            try
            {
                 pCapture.WriterNameGet(out filename);
            }
            catch (Exception)
            {

            }
            pCapture.ObjectClose();
            statusTimer_Tick(null, null);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // A one-second fade from fully transparent to opaque, applied only to the panel that
            // matches the source type.
            DoubleAnimation showStackPanel = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 1)));
            if (type == "MPLATFORMLib.MPlaylistClass")
            {
                PlaybackStackPanel.BeginAnimation(OpacityProperty, showStackPanel);
            }
            if (type == "MPLATFORMLib.MLiveClass")
            {
                CaptureStackPanel.BeginAnimation(OpacityProperty, showStackPanel);
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // The same fade reversed, from opaque to transparent over one second.
            DoubleAnimation hideStackPanel = new DoubleAnimation(1, 0, new Duration(new TimeSpan(0, 0, 0, 1)));
            if (type == "MPLATFORMLib.MPlaylistClass")
            {
                PlaybackStackPanel.BeginAnimation(OpacityProperty, hideStackPanel);
            }
            if (type == "MPLATFORMLib.MLiveClass")
            {
                CaptureStackPanel.BeginAnimation(OpacityProperty, hideStackPanel);

            }
        }

        /// <summary>
        /// Only the status timer stops here; the preview and the frame loop keep running until
        /// Disable is called.
        /// </summary>
        private void RemoveFromMultiviewButton_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RemoveElemEvent, sender));
            if (statusTimer != null)
            {
                statusTimer.Stop();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Points the preview back at the panel's window handle whenever the tile is resized.
            previewTest.PreviewWindowSet("", (long)PreviewPanel.Handle.ToInt32());
        }

        #endregion



        /// <summary>
        /// Sets the matching panel fully opaque; the Forms variant below does the same for handlers
        /// that take plain EventArgs.
        /// </summary>
        private void KeepAllVisible(object sender, MouseEventArgs e)
        {
            if (type == "MPLATFORMLib.MPlaylistClass")
            {
                PlaybackStackPanel.Opacity = 1;
            }
            if (type == "MPLATFORMLib.MLiveClass")
            {
                CaptureStackPanel.Opacity = 1;
            }
        }

        private void KeepAllVisibleForms(object sender, EventArgs e)
        {
            if (type == "MPLATFORMLib.MPlaylistClass")
            {
                PlaybackStackPanel.Opacity = 1;
            }
            if (type == "MPLATFORMLib.MLiveClass")
            {
                CaptureStackPanel.Opacity = 1;
            }
        }

        private void FormsHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// Attaches and enables the preview, then subscribes to resizes; each call adds one more
        /// SizeChanged subscription.
        /// </summary>
        public void UpdateSize()
        {
            previewTest.PreviewWindowSet("", (long)PreviewPanel.Handle.ToInt32());

            previewTest.PreviewEnable("", 0, 1);
            SizeChanged += UserControl_SizeChanged;
        }

        /// <summary>
        /// Only live tiles are affected: true disables the capture panel and false enables it
        /// again.
        /// </summary>
        public void DisableButtons(bool isSyncOk)
        {
            if (type == "MPLATFORMLib.MLiveClass")
            {
                CaptureStackPanel.IsEnabled = !isSyncOk;
            }
        }

        /// <summary>
        /// The tab's Tag must be a SendedStructure. Its Uid without the last character is compared
        /// to the PlaylistOnlyMode text: a match opens the playlist settings, and any other tab
        /// must hold a GeneralControl, whose renderer flag configures the device selector.
        /// </summary>
        private void OpenSettingsFromMultiview(object sender, RoutedEventArgs e)
        {
            TabItem element = MainWindow._tabItems[tabIndex];
            MainWindow.SendedStructure sencedStruct = (MainWindow.SendedStructure)element.Tag;
            if (element.Uid.Substring(0, element.Uid.Length - 1) == Properties.Resources.PlaylistOnlyMode)
            {
                PlaylistSettings set = new PlaylistSettings { Owner = Window.GetWindow(this) };
                set.SetCOntrolledObject(sencedStruct.Playlist);
                set.ShowDialog();
            }
            else
            {
                var mode = ((GeneralControl)element.Content)._isRenderer;
                var devSelector = new DeviceSelector { Owner = Window.GetWindow(this), isRenderer = mode};
                devSelector.SetUpdatedDevice(sencedStruct.Live, sencedStruct.Renderer);
                devSelector.ShowDialog();
            }
        }
    }
}
