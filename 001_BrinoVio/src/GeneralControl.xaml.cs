namespace BrinoVio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Xml;
    using CGEditor;
    using MCCDisplayLib;
    using MCOLORSLib;
    using Microsoft.Win32;
    using MLCHARGENLib;
    using MPLATFORMLib;

    /// <summary>
    /// Interaction logic for GeneralControl.xaml
    /// </summary>
    public partial class GeneralControl
    {
        private readonly EventWaitHandle m_hDone = new EventWaitHandle(false, EventResetMode.ManualReset);
        private readonly CoMLCharGenClass MainCharGen = new CoMLCharGenClass();

        private readonly CoMColorsClass _mainColors = new CoMColorsClass();
        private readonly MCCDisplayClass _mainClosedCaptions = new MCCDisplayClass();

        /// <summary>
        /// _mainList and timelineList are kept index-aligned. Entry i in each describes the same
        /// playlist item, and every add, insert, remove and sort changes both at the same index.
        /// </summary>
        private readonly ObservableCollection<PlaylistItem> _mainList = new ObservableCollection<PlaylistItem>();
        private readonly ObservableCollection<TimelineItem> timelineList = new ObservableCollection<TimelineItem>();
        public TabControl ParrenTabControl;
        /// <summary>
        /// Cookie passed by ref to SourceFrameGetEx on every pass. Only one preview loop may use it
        /// at a time, and it is reset to 0 after a failed fetch and whenever the preview is stopped
        /// or restarted.
        /// </summary>
        private long previewCookie;

        public MLiveClass MainLiveClass;
        public IMPreview MainPreview;
        public MPlaylistClass MainPlaylist;
        public MWriterClass MainWriter;
        public MRendererClass MainRenderer;

        /// <summary>
        /// IsPlaylist and IsLiveOnly are always opposite, both set from whether a playlist was
        /// given.
        /// </summary>
        public bool _isRenderer;
        public bool IsLiveOnly;
        public bool IsPlaylist;

        private Thread threadPreview;
        private MPreviewClass generalPreview;

        private bool isPlaylistCG;
        private bool isPlaylistCC;
        private bool isPlaylistColors;
        private bool isLiveCG;
        private bool isLiveCC;
        private bool isLiveColors;

        private ObservableCollection<CapturedItems> _capturedList;
        private bool _mouseCaptured;

        private int _previousTabSelected = -1;

        public FullScreenPreview FullScreen;
        /// <summary>
        /// -1 means no screen is in full screen.
        /// </summary>
        private int _isFullScreenNumber = -1;

        /// <summary>
        /// True whenever no preview loop is running. It is set false just before a running loop is
        /// told to stop, and WpfPreview sets it back to true as it exits.
        /// </summary>
        private bool realClose = true;

        private ListViewDragDropManager<PlaylistItem> manager;
        private ListViewDragDropManager<CapturedItems> captureManager;

        private BackgroundWorker thread;

        private BitmapSource bmp;

        // Represents the video stream to display in the preview control.
        private IMSource previewSource;

        private bool IsThread;

        private int garbageCounter;
        private bool isVideoAvailable = true;

        private int threadCount;
        private bool isDeintelaced = true;
        private bool isSyncStarted;

        public GeneralControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Joins the tab to its SDK objects: starts the device, loads the playlist, starts the preview
        /// and hands the objects to the child controls. Returns false when the device can't be started (busy).
        /// </summary>
        public bool SetControlledObject(MLiveClass live, MPlaylistClass playlist, MRendererClass renderer, MWriterClass writer, string tabName, TabControl parentTabControl, bool isRenderer, bool isWinLoad, string playlistConfig)
        {
            this.MainLiveClass = live;
            this.MainPlaylist = playlist;
            this.MainRenderer = renderer;
            this.MainWriter = writer;
            this.ParrenTabControl = parentTabControl;
            this._isRenderer = isRenderer;
            this.IsPlaylist = playlist != null;
            this.IsLiveOnly = playlist == null;

            try
            {
                // With a playlist, only its saved configuration is loaded here. A live-only tab
                // starts its live object instead. The renderer is then started on the playlist,
                // which is null for live-only tabs.
                if (this.MainPlaylist != null)
                {
                    if (!string.IsNullOrEmpty(playlistConfig))
                    {
                        this.MainPlaylist.PersistLoad(string.Empty, playlistConfig, string.Empty);
                    }
                }
                else
                {
                    this.MainLiveClass?.ObjectStart(null);
                }

                this.MainRenderer?.ObjectStart(this.MainPlaylist);
            }
            catch (Exception)
            {
                // Returns before any plugin, event or child control has been joined, so a failed
                // start leaves nothing to undo.
                return false;
            }

            // The playlist takes priority over the live object. The same object then feeds the
            // preview, the capture controller and the plugins below.
            object mainSource = this.MainPlaylist ?? (object)this.MainLiveClass;
            try
            {
                // Settings store booleans as text. Only the exact string "True" turns closed
                // captions on.
                bool isCC = MainWindow.MainSettings.IsCC == "True";
                if (this.MainPlaylist != null)
                {
                    // Each flag is set right after its plugin is added. If an add throws, the
                    // plugins after it in this block are skipped and their flags stay false, so
                    // AbortThread will not try to remove them.
                    this.MainPlaylist.PluginsAdd(this.MainCharGen, 0);
                    this.isPlaylistCG = true;
                    this.MainPlaylist.PluginsAdd(this._mainColors, 0);
                    this.isPlaylistColors = true;
                    if (isCC)
                    {
                        this.MainPlaylist.PluginsAdd(this._mainClosedCaptions, 0);
                        this.isPlaylistCC = true;
                    }
                }
                else if (this.MainLiveClass != null)
                {
                    this.MainLiveClass.PluginsAdd(this.MainCharGen, 0);
                    this.isLiveCG = true;
                    this.MainLiveClass.PluginsAdd(this._mainColors, 0);
                    this.isLiveColors = true;
                    if (isCC)
                    {
                        this.MainLiveClass.PluginsAdd(this._mainClosedCaptions, 0);
                        this.isLiveCC = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            this.generalPreview = new MPreviewClass();
            this.MainPreview = this.generalPreview;
            this.previewSource = (IMSource)mainSource;
            if (MainWindow.MainSettings.IsMuted == "True")
            {
                // Setting IsChecked from code does not raise Click, so the handler is called
                // directly to apply the muted level.
                this.MuteUnmuteButton.IsChecked = true;
                this.MuteUnmuteButton_Click(null, null);
            }

            this.Playlist.ItemsSource = this._mainList;
            this._capturedList = new ObservableCollection<CapturedItems>();
            this.CapturedDataGrid.ItemsSource = this._capturedList;
            this.LoadCapturedFiles();
            if (this.IsLiveOnly)
            {
                this.ListBoxName.Content = Properties.Resources.GCCAPTUREDFILES;
                this.PlaylistSettingsButton.Visibility = Visibility.Collapsed;
                this.PlaylistGrid.Visibility = Visibility.Collapsed;
                this.CapturedListGrid.Visibility = Visibility.Visible;
            }
            else
            {
                this.ListBoxName.Content = Properties.Resources.GCPLAYLIST;
                this.MainPlaylist.OnEvent += this.mainPlaylist_OnEvent;
                this.PlaybackController.SetControlledObject(this.MainPlaylist);
                this.PlaybackController.PlaylisTimeline.SetControlledObject(this.MainPlaylist, this._mainList, this.timelineList);
                this.BackgoundPlaylist.SetControlledObject(this.MainPlaylist);
                this.TitleDisplayPart.SetControlledObject(this.MainCharGen, this._mainList, this.Playlist, this.Miscellaneous);
                this.Miscellaneous.SetControlledObject(this.MainRenderer, this.MainPlaylist);
                this.GetList();
                // The drag-drop manager needs the ListView to be loaded. If it already is, the
                // handler runs now; otherwise it runs on Loaded and unsubscribes itself.
                if (this.Playlist.IsLoaded)
                {
                    this.Playlist_Loaded(this.Playlist, null);
                }
                else
                {
                    this.Playlist.Loaded += this.Playlist_Loaded;
                }
            }

            // The last argument is true only when a playlist exists.
            this.CaptureController.SetControlledObject(mainSource, this.MainWriter, this._capturedList, this.MainPlaylist != null);

            // With isWinLoad true the preview is not started here, and the tab shows no video
            // until UnMuteMelement is called.
            if (!isWinLoad)
            {
                this.UnMuteMelement();
            }

            return true;
        }

        /// <summary>
        /// Undoes SetControlledObject's joins once AbortThread has stopped and closed the objects.
        /// </summary>
        public void ReleaseControls()
        {
            if (this.MainPlaylist != null)
            {
                this.MainPlaylist.OnEvent -= this.mainPlaylist_OnEvent;
            }

            // The flags are cleared below so a repeated AbortThread does not remove the plugins
            // again.
            this.Playlist.Loaded -= this.Playlist_Loaded;
            this.PlaybackController.SetControlledObject(null);
            this.CaptureController.StopTick();
            this.CaptureController.SetControlledObject(null, null, this._capturedList, false);
            this.AirspacePopup.IsOpen = false;
            this.previewSource = null;
            this.MainPreview = null;
            this.generalPreview = null;
            this.isPlaylistCG = this.isPlaylistColors = this.isPlaylistCC = false;
            this.isLiveCG = this.isLiveColors = this.isLiveCC = false;
        }

        public void ShowRing()
        {
            this.LoadingRing.IsActive = true;
            this.LoadingRing.Visibility = Visibility.Visible;
            this.MainGrid.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// The window handle is bound on a separate thread after 500 ms, giving layout time to
        /// create the preview panel before PreviewWindowSet runs on the UI thread.
        /// </summary>
        public void HideRing()
        {
            var thr = new Thread(this.ResizeBody);
            thr.Start();
            this.LoadingRing.IsActive = false;
            this.LoadingRing.Visibility = Visibility.Hidden;
            this.MainGrid.Visibility = Visibility.Visible;
            this.AirspacePopup.ParentWindow = Window.GetWindow(this);
            this.AirspacePopup.IsOpen = true;
        }
        private void ResizeBody()
        {
            Thread.Sleep(500);
            if (this.generalPreview != null)
            {
                this.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        this.generalPreview.PreviewWindowSet(string.Empty, this.PreviewPanel.Handle.ToInt32());
                    }), null);
            }
        }

        #region public methods
        public void UpdateControl()
        {
        }

        #region public events
        public static readonly RoutedEvent GCDiskFullCaptureEvent = EventManager.RegisterRoutedEvent("GCDiskFullCapture", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CaptureControl));
        public static readonly RoutedEvent GCStartCaptureControlEvent = EventManager.RegisterRoutedEvent("GCStartCaptureControl", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CaptureControl));
        public static readonly RoutedEvent CloseTabErrorEvent = EventManager.RegisterRoutedEvent("CloseTabError", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GeneralControl));

        public event RoutedEventHandler GCDiskFullCapture
        {
            add => this.AddHandler(GCDiskFullCaptureEvent, value);
            remove => this.RemoveHandler(GCDiskFullCaptureEvent, value);
        }

        public event RoutedEventHandler GCStartCaptureControl
        {
            add => this.AddHandler(GCStartCaptureControlEvent, value);
            remove => this.RemoveHandler(GCStartCaptureControlEvent, value);
        }
        #endregion

        private void CaptureController_DiskFullCapture(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(GCDiskFullCaptureEvent));
        }

        private void CaptureController_StartCaptureControl(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(GCStartCaptureControlEvent));
        }

        #endregion

        #region public delegates
        public delegate Point GetDragDropPosition(IInputElement theElement);

        #endregion

        #region Private methods
        private void thread_ProgressChanged(object sender, ProgressChangedEventArgs e) { }

        #region Playlist

        private void Playlist_Loaded(object sender, RoutedEventArgs e)
        {
            this.PlaybackController.PlaylisTimeline.UpdateTimeline();
            this.manager = new ListViewDragDropManager<PlaylistItem>(this.Playlist);
            this.manager.SetPlaylistObject(this.MainPlaylist, this._mainList, this.PlaybackController.PlaylisTimeline, this.timelineList);
            this.Playlist.Loaded -= this.Playlist_Loaded;
        }

        #endregion


        #region Preview

        /// <summary>
        /// Body of the preview thread. It pulls frames from previewSource until IsThread is
        /// cleared, then sets realClose to true. The stop loops wait on that flag, so the
        /// assignment must remain the last step after the loop.
        /// </summary>
        private void WpfPreview()
        {
            while (true)
            {
                if (!this.IsThread)
                {
                    break;
                }
                MFrame actFrame = null;
                try
                {
                    if (this.previewSource != null)
                    {
                        this.previewSource.SourceFrameGetEx(ref this.previewCookie, -1, ref actFrame, 0);
                    }
                }
                catch
                {
                    // A failed fetch resets the cookie and retries at once. No UI update, release
                    // or GC step happens on that pass.
                    this.previewCookie = 0;
                    continue;
                }

                // Default values are used when no frame arrived, so the timecode and meters are
                // still refreshed on an empty pass.
                M_AV_PROPS props = new M_AV_PROPS();
                M_TIME time = new M_TIME();
                if (actFrame != null)
                {
                    actFrame.FrameAVPropsGet(out props);
                    actFrame.FrameTimeGet(out time);
                }

                        // Invoke is synchronous, so each loop pass waits until the UI thread has
                        // drawn the timecode and meters. That paces the loop to the UI, and it is
                        // why the stop loops in MuteMelement, UnMuteMelement and AbortThread pump
                        // the dispatcher rather than block.
                        this.Dispatcher.Invoke(
                        DispatcherPriority.Send,
                        new Action(() =>
                        {
                            if (this.Timecode != null)
                            {
                                this.Timecode.Text = time.tcFrame.nHours.ToString("D2") + ":" +
                                                     time.tcFrame.nMinutes.ToString("D2") + ":" +
                                                     time.tcFrame.nSeconds.ToString("D2") + ":" +
                                                     time.tcFrame.nFrames.ToString("D2");
                            }

                            if (this.AudioMeterrr != null)
                            {
                                this.AudioMeterrr.UpdateMeters(props, true);
                            }
                        }));

                try
                {
                    if (actFrame != null)
                    {
                        // Each frame is released on this thread right after use, so the native
                        // frame is not held until the wrapper is finalized.
                        Marshal.ReleaseComObject(actFrame);
                    }
                }
                catch (Exception ex)
                {
                    // ignored
                }

                // Every eighth pass forces a full collection. The counter cycles through 0 to 7.
                this.garbageCounter++;
                if (this.garbageCounter == 8)
                {
                    GC.Collect();
                    this.garbageCounter = 0;
                }
            }

            this.realClose = true;
        }

        #endregion

        #region Volume control

        private void VolumeBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this._mouseCaptured = true;
            double X = e.GetPosition(this.VolumeBar).X;
            double Coef = X / this.VolumeBar.ActualWidth;
            // The bar value is proportional to the click position, while the volume handlers
            // elsewhere read Value / 100 as the linear gain. That only agrees when Maximum is 100.
            this.VolumeBar.Value = Coef * this.VolumeBar.Maximum;


            // -90 dB is the floor used as silence throughout this control. Linear gain maps as dB
            // = 20·log10(gain), so 0.5 gives -6.02 dB and 0.1 gives -20 dB.
            double dB = -90;
            try
            {
                if (Coef > 0)
                {
                    dB = 20 * Math.Log10(Coef);
                }
            }
            catch
            {
            }

            this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, dB);
            this.VolumeLabel.Content = Coef.ToString("P0");
            this.MuteUnmuteButton.IsChecked = false;
            // Changing the volume also unmutes; the handler is called directly because setting
            // IsChecked from code raises no Click.
            this.MuteUnmuteButton_Click(null, null);
        }

        private void VolumeBar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this._mouseCaptured = false;
        }

        private void VolumeBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && this._mouseCaptured)
            {
                double X = e.GetPosition(this.VolumeBar).X;
                double Coef = X / this.VolumeBar.ActualWidth;
                this.VolumeBar.Value = Coef * this.VolumeBar.Maximum;

                double dB = -90;
                try
                {
                    if (Coef > 0)
                    {
                        dB = 20 * Math.Log10(Coef);
                    }
                }
                catch
                {
                }

                this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, dB);
                this.VolumeLabel.Content = Coef.ToString("P0");
            }
        }

        private void Preview_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // When muted, the first wheel step only unmutes and does not change the level.
            if (this.MuteUnmuteButton.IsChecked == true && this.MuteUnmuteButton.IsChecked != null)
            {
                this.MuteUnmuteButton.IsChecked = false;
                this.MuteUnmuteButton_Click(null, null);
                return;
            }

            double dB = -90;
            // Each notch moves the gain by LargeChange percent in the direction of the wheel. With
            // Value 50 and LargeChange 10, one notch up gives 0.6, which is -4.44 dB.
            double coefficient = (this.VolumeBar.Value / 100) + (0.01 * this.VolumeBar.LargeChange * Math.Sign(e.Delta));
            if (coefficient >= 1)
            {
                this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, 0);
                dB = 0;
            }
            else if (coefficient <= 0)
            {
                this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, -90);
                dB = -90;
            }
            else
            {
                try
                {
                    dB = 20 * Math.Log10(coefficient);
                }
                catch
                {
                }

                this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, dB);
            }

            // The bar is set back from the dB value. Hitting the -90 dB floor gives 100·10^-4.5 ≈
            // 0.003, shown as "0 %".
            this.VolumeBar.Value = 100 * Math.Pow(10, dB / 20);
            this.VolumeLabel.Content = (this.VolumeBar.Value / 100).ToString("P0");
        }

        #endregion

        private void Playlist_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var elementUnderMouse = Mouse.DirectlyOver as DependencyObject;
            // A double-click on a scroll area only clears the selection. Anywhere else it jumps to
            // the selected row and starts playback if the playlist is not already running.
            if (elementUnderMouse != null && !elementUnderMouse.ToString().Contains("ScrollViewer"))
            {
                try
                {
                    if (this.MainPlaylist == null)
                    {
                        return;
                    }

                    this.MainPlaylist.PlaylistPosSet(this.Playlist.SelectedIndex, 0, 0);

                    MPLATFORMLib.eMState plState;
                    this.MainPlaylist.ObjectStateGet(out plState);
                    if (plState != eMState.eMS_Running)
                    {
                        this.PlaybackController.Start();
                    }
                }

                catch (Exception ex)
                {
                    // ignored
                }
            }
            else
            {
                this.Playlist.UnselectAll();
            }
        }

        /// <summary>
        /// Runs on a worker thread. SDK calls happen here, while every TimelineItem creation and
        /// list change is marshalled to the Playlist's dispatcher. A file that the SDK rejects is
        /// reported and skipped.
        /// </summary>
        private void AddItem(string[] arrStrFiles, int insertInd)
        {
            int insertIndex;
            double dDuration;
            int itemIndex;
            if (this.MainPlaylist == null)
            {
                return;
            }

            foreach (string path in arrStrFiles)
            {
                MItem pFile;
                // insertIndex is reset for every file, so each file in the batch is requested at
                // position insertInd. A value of -1 appends.
                insertIndex = insertInd;
                try
                {
                    this.MainPlaylist.PlaylistAdd(null, path, string.Empty, ref insertIndex, out pFile);
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.File + path + Properties.Resources.CantAddToPlaylist, Window.GetWindow(this)); }), null);
                    continue;
                }

                // The first item on an empty list sets the timeline interval. That must happen
                // before FillControl reads it through GetInterval.
                if (this._mainList.Count == 0)
                {
                    this.PlaybackController.PlaylisTimeline.CalculateInterval(pFile);
                }

                TimelineItem item = null;
                this.Playlist.Dispatcher.Invoke(new Action(() =>
                {
                    item = new TimelineItem();
                    item.Tag = pFile;
                    item.FillControl(pFile, this.PlaybackController.PlaylisTimeline.GetInterval());
                }), null);

                var newItem = new PlaylistItem
                {
                    Name = Truncate(path.Substring(path.LastIndexOf("\\", StringComparison.Ordinal) + 1), 45),
                    TagItem = pFile,
                    IsFile = true,
                    IsInternalSync = true
                };

                pFile.ItemPosGet(out dDuration, out itemIndex);
                var time = TimeSpan.FromSeconds(dDuration);
                // Only the Hours component is shown, so whole days are dropped. 3725 s gives
                // "01:02:05", and 90061 s gives "01:01:01".
                newItem.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

                pFile.ItemPlayTimeGet(out dDuration);
                newItem.Lenght = dDuration;

                if (insertInd >= 0)
                {
                    this.Playlist.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            this._mainList.Insert(insertInd, newItem);
                            this.timelineList.Insert(insertInd, item);
                        }),
                        null);
                }
                else
                {
                    this.Playlist.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            this._mainList.Add(newItem);
                            this.timelineList.Add(item);
                        }),
                        null);
                }
            }

            // Positions are recomputed once, after the whole batch.
            this.UpdatePositions();
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    if (this.TitleDisplayPart.enabler)
                    {
                        this.TitleDisplayPart.UpdateList();
                    }
                }),
                null);
        }

        private void Playlist_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                var oldCursor = this.Cursor;
                this.Cursor = Cursors.Wait;
                var thr = new Thread(() => this.AddItem(files, this.manager.dropIndex)) { Name = "AddItemDrop", Priority = ThreadPriority.BelowNormal };
                thr.Start();
                this.manager.ClearMargins();
                this.Cursor = oldCursor;
                if (this.TitleDisplayPart.enabler)
                {
                    this.TitleDisplayPart.UpdateList();
                }
            }
        }

        /// <summary>
        /// Refreshes every row's position and length from the SDK. It iterates a snapshot because
        /// other threads add and remove rows meanwhile.
        /// </summary>
        private void UpdatePositionsThreadBody()
        {
            double dDuration;
            int index;
            foreach (PlaylistItem item in this._mainList.ToList())
            {
                item.TagItem.ItemPosGet(out dDuration, out index);
                var time = TimeSpan.FromSeconds(dDuration);

                item.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

                item.TagItem.ItemPlayTimeGet(out dDuration);
                item.Lenght = dDuration;
            }

            if (this.MainPlaylist == null)
            {
                return;
            }

            MPLATFORMLib.eMState plState;
            this.MainPlaylist.ObjectStateGet(out plState);
            // A closed playlist is moved back to its first item. Failures are ignored.
            if (plState == eMState.eMS_Closed)
            {
                try
                {
                    this.MainPlaylist.PlaylistPosSet(0, 0, 0);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// The two refreshes run on separate threads with no ordering between them.
        /// </summary>
        private void UpdatePositions()
        {
            var updateThr = new Thread(this.UpdatePositionsThreadBody) { Name = "UpdatePosition", Priority = ThreadPriority.BelowNormal };
            updateThr.Start();
            var updateThr2 = new Thread(this.PlaybackController.PlaylisTimeline.UpdateTimeline) { Name = "updateTimePlaybackController", Priority = ThreadPriority.BelowNormal };
            updateThr2.Start();
        }

        #region ButtonSetting_Click

        private void ButtonSetting_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button)) return;
                this.OpenSettingsMenu((MItem) ((Button) sender).Tag);
        }

        private void ButtonSetting_MouseEnter(object sender, MouseEventArgs e)
        {
            // While the pointer is over a row's settings button, the deselect handler is detached.
            // The click then reaches ButtonSetting_Click with the row still selected.
            this.Playlist.PreviewMouseLeftButtonDown -= this.Playlist_PreviewMouseLeftButtonDown;
        }

        private void ButtonSetting_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Playlist.PreviewMouseLeftButtonDown += this.Playlist_PreviewMouseLeftButtonDown;
        }

        #endregion

        private void Playlist_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var elementUnderMouse = Mouse.DirectlyOver as DependencyObject;
            // A click on anything other than text, such as empty space, clears the selection. The
            // check compares the element's type name.
            if (elementUnderMouse != null && !elementUnderMouse.ToString().Contains("TextBlock"))
            {
                this.Playlist.UnselectAll();
            }
        }

        #region Playlist_OnEvent

        /// <summary>
        /// Reacts only to the playlist's "switch"/"to" event. Index -1 fetches the current item,
        /// and its position selects the matching row. All failures are swallowed.
        /// </summary>
        private void mainPlaylist_OnEvent(string bsChannelId, string bsEventName, string bsEventParam,
            object pEventObject)
        {
            if (bsEventName == "switch" && bsEventParam == "to" && this._mainList.Count > 0)
            {
                try
                {
                    if (this.MainPlaylist == null)
                    {
                        return;
                    }

                    double d;
                    string s;
                    MItem pItem;
                    this.MainPlaylist.PlaylistGetByIndex(-1, out d, out s, out pItem);
                    double dDuration;
                    int itemIndex;
                    pItem.ItemPosGet(out dDuration, out itemIndex);
                    try
                    {
                        this.Playlist.SelectedIndex = itemIndex;
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
        }

        #endregion

        #region ButtonSavePlaylist_Click

        public void ButtonSavePlaylist_Click(object sender, RoutedEventArgs e)
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            var saveFileDialog1 = new SaveFileDialog
            {
                Filter = "Direct Take Playlist files (*.dtpl)|*.dtpl|All Files|*.*",
                DefaultExt = ".dtpl",
            };

            bool? result = saveFileDialog1.ShowDialog();
            string saveString;
            if (result != null && (bool) result)
            {
                this.MainPlaylist.PersistSaveToString(string.Empty, out saveString, string.Empty);
                this.MainPlaylist.PersistSaveToFile(string.Empty, saveFileDialog1.FileName, string.Empty);
            }
        }

        #endregion

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string path = this._capturedList[this.CapturedDataGrid.SelectedIndex].FullPath;
            var tFile = new FileInfo(path);

            if (tFile.Exists)
            {
                string command = "/select, \"" + path + "\"";
                Process.Start("explorer.exe", command);
            }
            else
            {
                CustomMessage.Display(Properties.Resources.CantShowFile, Window.GetWindow(this));
            }
        }

        #region ButtonLoadPlaylist_Click

        public void ButtonLoadPlaylist_Click(object sender, RoutedEventArgs e)
        {
            if (this.MainPlaylist == null)
                return;
                var openFileDialog1 = new OpenFileDialog
                {
                    Filter = "Direct Take Playlist files (*.dtpl)|*.dtpl|All Files|*.*", DefaultExt = ".dtpl"
                };

                bool? result = openFileDialog1.ShowDialog();
                if (result != null && (bool) result)
                {
                    try
                    {
                        this.MainPlaylist.PersistLoad(string.Empty, openFileDialog1.FileName, string.Empty);
                    }
                    catch (Exception exception)
                    {
                        CustomMessage.Display(Properties.Resources.CantLoadPlaylist, Window.GetWindow(this));
                        return;
                }

                    // The list is rebuilt only after a successful load. A failed load returns
                    // before the list is touched.
                    this.GetList();
                }

                if (this.TitleDisplayPart.enabler)
                {
                    this.TitleDisplayPart.UpdateList();
                }
            }

        /// <summary>
        /// Rebuilds both lists from the SDK playlist on the calling thread. Command items are named
        /// "command parameters"; all other items use the text after the last backslash, cut to 45
        /// characters.
        /// </summary>
        private void GetList()
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            this._mainList.Clear();
            this.timelineList.Clear();
            int cnt;
            double dTotalDuration;
            this.MainPlaylist.PlaylistGetCount(out cnt, out dTotalDuration);
            for (var i = 0; i < cnt; i++)
            {
                double dur;
                string name;
                MItem pItem;
                this.MainPlaylist.PlaylistGetByIndex(i, out dur, out name, out pItem);
                eMItemType type;
                pItem.ItemTypeGet(out type);

                if (this._mainList.Count == 0)
                {
                    this.PlaybackController.PlaylisTimeline.CalculateInterval(pItem);
                }

                TimelineItem item = null;
                this.Playlist.Dispatcher.Invoke(new Action(() =>
                {
                    item = new TimelineItem();
                    item.Tag = pItem;
                    item.FillControl(pItem, this.PlaybackController.PlaylisTimeline.GetInterval());
                }), null);

                var newItem = new PlaylistItem
                {
                    TagItem = pItem,
                    IsFile = type == eMItemType.eMPIT_File,
                    IsInternalSync = true
                };

                double dDuration;
                int itemIndex;
                pItem.ItemPosGet(out dDuration, out itemIndex);
                var time = TimeSpan.FromSeconds(dDuration);
                newItem.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

                pItem.ItemPlayTimeGet(out dDuration);
                newItem.Lenght = dDuration;

                if (type != eMItemType.eMPIT_Command)
                {
                    newItem.Name = Truncate(name.Substring(name.LastIndexOf('\\') + 1), 45);
                }
                else
                {
                    pItem.ItemCommandGet(out name, out string parameters, out object pValue);
                    newItem.Name = name + " " + parameters;
                }

                this._mainList.Add(newItem);
                this.timelineList.Add(item);
            }

            if (cnt > 0)
            {
                this.PlaybackController.PlaylisTimeline.UpdateTimeline();
            }
        }

        #endregion

        #region ButtonAddFile_Click

        public void ButtonAddFile_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "Media files (*.mp4, *.mov, *.mxf, *.mpg, *.ts, *.mkv, *.webm, *.avi, *.dv, *.gxf, *.vob, *.asf, *.wmv)|*.mp4;*.mov;*.mxf;*.mpg;*.ts;*.mkv;*.webm;*.avi;*.dv;*.gxf;*.vob;*.asf;*.wmv|MPEG-4 Files (*.mp4)|*.mp4|MOV Files (*.mov)|*.mov|MXF Files (*.mxf)|*.mxf|MPEG-2 Files (*.mpg)|*.mpg|MPEG-2 TS Files (*.ts)|*.ts|MKV Files (*.mkv)|*.mkv|MPEG-2 Files (*.mpg)|*.mpg|WebM Files (*.webm)|*.webm|AVI Files (*.avi)|*.avi|DV Files (*.dv)|*.dv|GXF Files (*.gxf)|*.gxf|VOB Files (*.vob)|*.vob|ASF Files (*.asf)|*.asf|WMV Files (*.wmv)|*.wmv|All Files (*.*)|*.*"
            };

            bool? result = fileDialog.ShowDialog();
            if (result != null && (bool)result)
            {
                var oldCursor = this.Cursor;
                this.Cursor = Cursors.Wait;
                var thr = new Thread(() => this.AddItem(fileDialog.FileNames, -1)) { Name = "NewAddItem", Priority = ThreadPriority.BelowNormal };
                thr.Start();
                this.Cursor = oldCursor;
            }
        }

        #endregion

        #region Player_TimeChanged

        private void Playlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so marking it handled keeps the enclosing TabControls from
            // treating a row selection as a tab change.
            e.Handled = true;
            if (this.Playlist.SelectedIndex < 0)
            {
                return;
            }

            if (this.TitleDisplayPart.enabler)
            {
                this.TitleDisplayPart.UpdateProperties();
            }

            MItem currItem = this._mainList[this.Playlist.SelectedIndex].TagItem;
            this.PlaybackController.UpdateControl(currItem);
        }

        #endregion

        #region ButtonAddLive_Click

        public void ButtonAddLive_Click(object sender, RoutedEventArgs e)
        {
            var thr = new Thread(this.AddLiveItem) { Name = "AddLiveItem", Priority = ThreadPriority.BelowNormal };
            thr.Start();
            if (this.TitleDisplayPart.enabler)
            {
                this.TitleDisplayPart.UpdateList();
            }
        }

        /// <summary>
        /// Adds an empty live item and opens FormLive modally on the UI thread. This thread waits
        /// for the dialog to close, then names the row after the video device if the item is
        /// running, or shows the not-configured text otherwise.
        /// </summary>
        private void AddLiveItem()
        {
            MItem pLive;
            if (this.MainPlaylist == null)
            {
                return;
            }

            int insertIndex = -1;
            this.MainPlaylist.PlaylistAdd(null, "my_live", "live", ref insertIndex, out pLive);

            this.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        var form = new FormLive { m_pDevice = pLive, Owner = Window.GetWindow(this) };
                        form.ShowDialog();
                    }),
                null);

            if (this._mainList.Count == 0)
            {
                this.PlaybackController.PlaylisTimeline.CalculateInterval(pLive);
            }

            TimelineItem item = null;
            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                item = new TimelineItem();
                item.Tag = pLive;
                item.FillControl(pLive, this.PlaybackController.PlaylisTimeline.GetInterval());
            }), null);

            eMState state;
            ((IMObject)pLive).ObjectStateGet(out state);

            string name;
            string label;
            int index;
            if (state == eMState.eMS_Running)
            {
                ((IMDevice)pLive).DeviceGet("video", out name, out label, out index);
            }
            else
            {
                name = Properties.Resources.NotConfiguredDevice;
            }

            var newItem = new PlaylistItem
            {
                Name = Truncate(name, 45),
                TagItem = pLive,
                IsFile = false,
                IsInternalSync = true
            };
            double dDuration;
            int itemIndex;
            pLive.ItemPosGet(out dDuration, out itemIndex);
            var time = TimeSpan.FromSeconds(dDuration);
            newItem.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

            pLive.ItemPlayTimeGet(out dDuration);
            newItem.Lenght = dDuration;

            this.Playlist.Dispatcher.Invoke(
                new Action(() =>
                {
                    this._mainList.Add(newItem);
                    this.timelineList.Add(item);
                }),
                null);

            this.PlaybackController.PlaylisTimeline.UpdateTimeline();
        }

        #endregion

        #region ButtonAddUrl_Click

        public void ButtonAddUrl_Click(object sender, RoutedEventArgs e)
        {
            var addUrlWindow = new AddURLForm { Owner = Window.GetWindow(this) };
            bool? result = addUrlWindow.ShowDialog();
            if (result == null || !(bool) result)
            {
                return;
            }

            var thr = new Thread(() => this.AddItem(new[] { addUrlWindow.URL }, -1)) { Name = "AddURLThread", Priority = ThreadPriority.BelowNormal };
            thr.Start();
        }

        #endregion

        #region ButtonAddList_Click

        public void ButtonAddList_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog1 = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "MPEG-4 Files (*.mp4)|*.mp4|MOV Files (*.mov)|*.mov|MXF Files (*.mxf)|*.mxf|MPEG-2 Files (*.mpg)|*.mpg|MPEG-2 TS Files (*.ts)|*.ts|MKV Files (*.mkv)|*.mkv|WebM Files (*.webm)|*.webm|AVI Files (*.avi)|*.avi|DV Files (*.dv)|*.dv|GXF Files (*.gxf)|*.gxf|VOB Files (*.vob)|*.vob|ASF Files (*.asf)|*.asf|WMV Files (*.wmv)|*.wmv|All Files (*.*)|*.*"
            };

            bool? result = openFileDialog1.ShowDialog();
            if (result != null && ((bool)result && openFileDialog1.FileNames.Length > 0))
            {
                string[] arrStrFiles = openFileDialog1.FileNames;
                var oldCursor = this.Cursor;
                var thr = new Thread(() => this.AddSubPlaylistItem(arrStrFiles)) { Name = "AddSubplaylist", Priority = ThreadPriority.BelowNormal };
                thr.Start();
                this.Cursor = oldCursor;
            }

            if (this.TitleDisplayPart.enabler)
            {
                this.TitleDisplayPart.UpdateList();
            }
        }

        /// <summary>
        /// The first file that adds successfully becomes a sub-playlist in the main playlist, and
        /// the remaining files go inside it. If the first file fails, the next one is tried as the
        /// container. If none succeed, no row is added.
        /// </summary>
        private void AddSubPlaylistItem(string[] files)
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            int index = -1;
            MItem pPlaylist = null;
            var filename = string.Empty;
            foreach (string path in files)
            {
                index = -1;
                if (pPlaylist == null)
                {
                    try
                    {
                        this.MainPlaylist.PlaylistAdd(null, path, "playlist", ref index, out pPlaylist);
                        if (string.IsNullOrEmpty(filename))
                        {
                            filename = path;
                        }
                    }
                    catch
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            CustomMessage.Display(Properties.Resources.File + path + Properties.Resources.CantAddToPlaylist, Window.GetWindow(this));
                        }));
                        pPlaylist = null;
                        filename = string.Empty;
                        continue;
                    }
                }
                else
                {
                    try
                    {
                        ((IMPlaylist)pPlaylist).PlaylistAdd(null, path, string.Empty, ref index, out var temp);
                    }
                    catch
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            CustomMessage.Display(Properties.Resources.File + path + Properties.Resources.CantAddToPlaylist, Window.GetWindow(this));
                        }));
                    }
                }
            }

            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            var file = new FileInfo(filename);
            var newItem = new PlaylistItem
            {
                Name = Properties.Resources.Subplaylist + ": " + Truncate(file.Name, 25) + ", ...",
                TagItem = pPlaylist,
                IsFile = false,
                IsInternalSync = true
            };

            if (this._mainList.Count == 0)
            {
                this.PlaybackController.PlaylisTimeline.CalculateInterval(pPlaylist);
            }

            TimelineItem item = null;
            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                item = new TimelineItem();
                item.Tag = pPlaylist;
                item.FillControl(pPlaylist, this.PlaybackController.PlaylisTimeline.GetInterval());
            }), null);

            double dDuration;
            int itemIndex;
            pPlaylist.ItemPosGet(out dDuration, out itemIndex);
            var time = TimeSpan.FromSeconds(dDuration);
            newItem.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

            pPlaylist.ItemPlayTimeGet(out dDuration);
            newItem.Lenght = dDuration;

            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                this._mainList.Add(newItem);
                this.timelineList.Add(item);
            }), null);

            this.PlaybackController.PlaylisTimeline.UpdateTimeline();
        }

        #endregion

        #region ButtonAddCommand_Click

        public void ButtonAddCommand_Click(object sender, RoutedEventArgs e)
        {
            var folderDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = false,
                Description = Properties.Resources.imageSequenceTitle
            };

            var selectedFolder = string.Empty;
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                selectedFolder = folderDialog.SelectedPath;
            }

            if (string.IsNullOrEmpty(selectedFolder))
            {
                return;
            }

            // Any file in the top folder counts. An empty folder is rejected before a worker
            // thread is started.
            var files = Directory.GetFiles(selectedFolder, "*.*", SearchOption.TopDirectoryOnly);
            if (!files.Any())
            {
                CustomMessage.Display(Properties.Resources.ISError, Window.GetWindow(this));
                return;
            }

            var thr = new Thread(() => this.AddIsItem(selectedFolder)) { Name = "AddImageSequence", Priority = ThreadPriority.BelowNormal };
            thr.Start();
            if (this.TitleDisplayPart.enabler)
            {
                this.TitleDisplayPart.UpdateList();
            }
        }

        private void AddIsItem(string folder)
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            MItem pItem;
            int insertIndex;
            try
            {
                insertIndex = -1;
                // The whole folder is added as one item through a "*.*" pattern.
                // ShowItemInExplorer relies on that pattern to recognize these items.
                this.MainPlaylist.PlaylistAdd(null, Path.Combine(folder, "*.*"), "mformats=false", ref insertIndex, out pItem);
            }
            catch
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    CustomMessage.Display(Properties.Resources.ISError2, Window.GetWindow(this));
                }));
                return;
            }

            if (this._mainList.Count == 0)
            {
                this.PlaybackController.PlaylisTimeline.CalculateInterval(pItem);
            }

            TimelineItem item = null;
            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                item = new TimelineItem();
                item.Tag = pItem;
                item.FillControl(pItem, this.PlaybackController.PlaylisTimeline.GetInterval());
            }), null);

            var newItem = new PlaylistItem
            {
                Name = Properties.Resources.ImageSequence + ": " + Truncate(folder.Substring(folder.LastIndexOf("\\", StringComparison.Ordinal) + 1), 25),
                TagItem = pItem,
                IsFile = true,
                IsInternalSync = true
            };
            double dDuration;
            int itemIndex;
            pItem.ItemPosGet(out dDuration, out itemIndex);
            var time = TimeSpan.FromSeconds(dDuration);
            newItem.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

            pItem.ItemPlayTimeGet(out dDuration);
            newItem.Lenght = dDuration;

            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                this._mainList.Add(newItem);
                this.timelineList.Add(item);
            }), null);
            this.UpdatePositions();
        }

        #endregion

        private void Playlist_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.Playlist.SelectedIndex < 0)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                var thr = new Thread(this.RemoveItems) { Name = "ItemRemove", Priority = ThreadPriority.BelowNormal };
                thr.Start();
                if (this.TitleDisplayPart.enabler)
                {
                        this.TitleDisplayPart.UpdateList();
                    }
            }
        }

        private void RemoveItems()
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            var count = 0;
            IList list = null;
            // SelectedItems is the live collection, so it shrinks as rows are removed, and list[0]
            // is always the next item still selected. SelectedIndex points at that same first
            // selected item, so the SDK removal and both list removals hit one entry.
            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                count = this.Playlist.SelectedItems.Count;
                list = this.Playlist.SelectedItems;
            }), null);

            // The loop runs once per item that was selected when the delete started.
            for (var i = 0; i < count; i++)
            {
                if (list.Count > 0)
                {
                    this.MainPlaylist.PlaylistRemove(((PlaylistItem)list[0]).TagItem);
                    this.Playlist.Dispatcher.Invoke(new Action(() =>
                    {
                        this.timelineList.RemoveAt(this.Playlist.SelectedIndex);
                        this._mainList.RemoveAt(this.Playlist.SelectedIndex);
                    }), null);
                }
            }

            this.UpdatePositions();
        }

        #region Preview ContextMenuOpening

        /// <summary>
        /// The first five menu entries are fixed. The first four are enabled only when a playlist
        /// exists. Everything after index 4 was added by an earlier opening and is removed before
        /// the menu is rebuilt.
        /// </summary>
        private void Preview_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (this.IsLiveOnly)
            {
                for (var i = 0; i < 4; i++)
                {
                    ((MenuItem)(this.MainContextMenu.Items[i])).IsEnabled = false;
                }

                for (var i = this.MainContextMenu.Items.Count - 1; i > 4; i--)
                {
                    this.MainContextMenu.Items.RemoveAt(i);
                }

                this.FillFullScreens();

                return;
            }

            for (var i = 0; i < 4; i++)
            {
                ((MenuItem)(this.MainContextMenu.Items[i])).IsEnabled = true;
            }

            for (var i = this.MainContextMenu.Items.Count - 1; i > 4; i--)
            {
                this.MainContextMenu.Items.RemoveAt(i);
            }

            this.FillFullScreens();

            this.FillAudioContextMenu();
            this.FillVideoContextMenu();
        }

        private void FillFullScreens()
        {
            try
            {
                // A full-screen window that has been closed no longer counts as checked.
                if (this.FullScreen != null && !this.FullScreen.IsLoaded)
                {
                    this._isFullScreenNumber = -1;
                }
            }
            catch
            {
            }

            var screens = System.Windows.Forms.Screen.AllScreens;
            this.MainContextMenu.Items.Add(new Separator());
            var item = new MenuItem { Header = Properties.Resources.FullScreen };
            this.MainContextMenu.Items.Add(item);
            var i = 0;
            var arr = new MenuItem[screens.Count()];
            foreach (var screen in screens)
            {
                arr[i] = new MenuItem
                    {
                        Tag = new ValueType[] { screen.Bounds, i },
                        Header = Properties.Resources.Fullscreenonscreen
                    };
                if (i > 0)
                {
                    arr[i].Header += " " + i;
                }

                if (this._isFullScreenNumber == i)
                {
                    arr[i].IsChecked = true;
                }

                arr[i].Click += this.FullScreenEnable;
                item.Items.Add(arr[i]);

                i++;
            }
        }

        private void FullScreenEnable(object sender, RoutedEventArgs e)
        {
            var tabCol = (ObservableCollection<TabItem>)this.ParrenTabControl.ItemsSource;

            // Every tab's full-screen window is closed first, so at most one exists across tabs.
            foreach (var control in tabCol.Select(tabItem => (GeneralControl)tabItem.Content).Where(control => control != null).Where(control => control.FullScreen != null))
            {
                control.FullScreen.Close();
            }

            var curItem = (MenuItem)sender;
            // Clicking the checked screen only closes it. _isFullScreenNumber is left as is;
            // FillFullScreens clears it next time because that window is no longer loaded.
            if (curItem.IsChecked)
            {
                return;
            }

            var rect = (ValueType[])curItem.Tag;
            var p = Window.GetWindow(this);
            if (p != null)
            {
                // The window is placed 5 px inside the top-left corner of the chosen screen's
                // bounds.
                this.FullScreen = new FullScreenPreview(((System.Drawing.Rectangle)rect[0]).Left + 5, ((System.Drawing.Rectangle)rect[0]).Top + 5);
                this.FullScreen.Show();
                if (this.MainPlaylist != null)
                {
                    this.FullScreen.FillSource(this.MainPlaylist);
                }
                else
                {
                    this.FullScreen.FillSource(this.MainLiveClass);
                }
            }

            this._isFullScreenNumber = (int)rect[1];
        }

        private void FillVideoContextMenu()
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            var videoItem = new MenuItem { Header = Properties.Resources.Video };
            this.MainContextMenu.Items.Add(videoItem);

            try
            {
                double d;
                string name;
                MItem item;
                this.MainPlaylist.PlaylistGetByIndex(-1, out d, out name, out item);
                string tracksQty;
                string curTrackStr;
                ((IMProps)item).PropsGet("file::info::video_tracks", out tracksQty);
                ((IMProps)item).PropsGet("file::video_track", out curTrackStr);

                var curTrack = Convert.ToInt32(curTrackStr, CultureInfo.InvariantCulture);
                var tracks = Convert.ToInt32(tracksQty, CultureInfo.InvariantCulture);
                var multiselector = new MenuItem[tracks + 1];
                var noTrackSelected = true;
                for (var i = 1; i <= tracks; i++)
                {
                    multiselector[i] = new MenuItem
                    {
                        Tag = (i - 1).ToString(CultureInfo.InvariantCulture),
                        Header = Properties.Resources.VideoTrack + " " + i,
                        IsCheckable = true
                    };

                    videoItem.Items.Add(multiselector[i]);
                    multiselector[i].Click += this.VideoTrackSelection_Click;

                    if (curTrack != i - 1)
                    {
                        continue;
                    }

                    multiselector[i].IsChecked = true;
                    noTrackSelected = false;
                }

                // The "-1" entry is checked when the current track matches none of the listed
                // tracks. Any failure leaves the submenu empty, but its header has already been
                // added.
                var disableVideo = new MenuItem
                {
                    Tag = (-1).ToString(CultureInfo.InvariantCulture),
                    Header = Properties.Resources.Disablevideo,
                    IsCheckable = true,
                    IsChecked = noTrackSelected
                };

                videoItem.Items.Add(disableVideo);
                disableVideo.Click += this.VideoTrackSelection_Click;
            }
            catch (Exception ex)
            {
            }
        }

        private void VideoTrackSelection_Click(object sender, RoutedEventArgs e)
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            var curItem = (MenuItem)sender;
            curItem.IsChecked = true;
            double d;
            string name;
            MItem item;
            // The track is set on the playlist's current item, not on the selected row.
            this.MainPlaylist.PlaylistGetByIndex(-1, out d, out name, out item);
            ((IMProps)item).PropsSet("file::video_track", curItem.Tag.ToString());
        }

        private void FillAudioContextMenu()
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            this.MainContextMenu.Items.Add(new Separator());
            var audioItem = new MenuItem { Header = Properties.Resources.Audio };
            this.MainContextMenu.Items.Add(audioItem);

            try
            {
                double d;
                string name;
                MItem item;
                this.MainPlaylist.PlaylistGetByIndex(-1, out d, out name, out item);
                string tracksQty;
                // Same layout as the video submenu: zero-based Tag, one-based header, "-1" to
                // disable.
                string curTrackStr;
                ((IMProps)item).PropsGet("file::info::audio_tracks", out tracksQty);
                ((IMProps)item).PropsGet("file::audio_track", out curTrackStr);

                var curTrack = Convert.ToInt32(curTrackStr, CultureInfo.InvariantCulture);
                var tracks = Convert.ToInt32(tracksQty, CultureInfo.InvariantCulture);
                var multiselector = new MenuItem[tracks + 1];
                var noTrackSelected = true;
                for (var i = 1; i <= tracks; i++)
                {
                    multiselector[i] = new MenuItem
                    {
                        Tag = (i - 1).ToString(CultureInfo.InvariantCulture),
                        Header = Properties.Resources.AudioTrack + " " + i,
                        IsCheckable = true
                    };

                    audioItem.Items.Add(multiselector[i]);
                    multiselector[i].Click += this.AudioTrackSelection_Click;
                    if (curTrack != i - 1)
                    {
                        continue;
                    }

                    multiselector[i].IsChecked = true;
                    noTrackSelected = false;
                }

                var disableAudio = new MenuItem
                {
                    Tag = (-1).ToString(CultureInfo.InvariantCulture),
                    Header = Properties.Resources.Disableaudio,
                    IsCheckable = true,
                    IsChecked = noTrackSelected
                };

                audioItem.Items.Add(disableAudio);
                disableAudio.Click += this.AudioTrackSelection_Click;
            }
            catch (Exception ex)
            {
            }
        }

        private void AudioTrackSelection_Click(object sender, RoutedEventArgs e)
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            var curItem = (MenuItem)sender;
            curItem.IsChecked = true;
            double d;
            string name;
            MItem item;
            this.MainPlaylist.PlaylistGetByIndex(-1, out d, out name, out item);
            ((IMProps)item).PropsSet("file::audio_track", curItem.Tag.ToString());
        }

        #endregion
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks it handled so the inner tab switch does not reach handlers on the outer tab
            // control.
            e.Handled = true;
        }

        #region public event TemplateControl.CloseTabError

        public event RoutedEventHandler CloseTabError
        {
            add => this.AddHandler(CloseTabErrorEvent, value);
            remove => this.RemoveHandler(CloseTabErrorEvent, value);
        }

        private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Integer division, so a standard 120-unit notch moves the bar 10 points. The slider
            // keeps Value within Minimum and Maximum.
            this.VolumeBar.Value += e.Delta / 12;
            double coefficient = this.VolumeBar.Value / 100;
            double dB = -90;
            try
            {
                if (coefficient > 0)
                {
                    dB = 20 * Math.Log10(coefficient);
                }
            }
            catch (Exception ex)
            {
            }

            this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, dB);
            this.VolumeLabel.Content = coefficient.ToString("P0");
            this.MuteUnmuteButton.IsChecked = false;
            this.MuteUnmuteButton_Click(null, null);
        }

        /// <summary>
        /// Checked means muted at -90 dB. Unchecked reapplies the bar's level, and a zero bar also
        /// gives -90.
        /// </summary>
        private void MuteUnmuteButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.MuteUnmuteButton.IsChecked == false)
            {
                double dB = -90;
                try
                {
                    if (this.VolumeBar.Value / 100 > 0)
                    {
                        dB = 20 * Math.Log10(this.VolumeBar.Value / 100);
                    }
                }
                catch (Exception ex)
                {
                }

                this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, dB);
                this.VolumeBar.Opacity = 1;
            }
            else
            {
                this.generalPreview.PreviewAudioVolumeSet(string.Empty, -1, -90);
                this.VolumeBar.Opacity = 0.5;
            }
        }

        #endregion

        private void PlaybackController_OnUpdateDurations(object sender, RoutedEventArgs e)
        {
            this.UpdatePositions();
        }

        #region Context menu

        private void PlayMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.PlaybackController.Start();
        }

        private void StopMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.PlaybackController.Stop();
        }

        private void NextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.PlaybackController.GoNext(1);
        }

        private void PrevMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.PlaybackController.GoNext(-1);
        }

        private void PlayContextItemClick(object sender, RoutedEventArgs e)
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            this.MainPlaylist.PlaylistPosSet(this.Playlist.SelectedIndex, 0, 0);

            MPLATFORMLib.eMState plState;
            this.MainPlaylist.ObjectStateGet(out plState);
            if (plState != eMState.eMS_Running)
            {
                this.PlaybackController.Start();
            }
        }

        private void RemoveContextItemClick(object sender, RoutedEventArgs e)
        {
            var thr = new Thread(this.RemoveItems) { Name = "RemoveItemContext", Priority = ThreadPriority.BelowNormal };
            thr.Start();
            if (this.TitleDisplayPart.enabler)
            {
                this.TitleDisplayPart.UpdateList();
            }
        }

        private void Playlist_MouseLeave(object sender, MouseEventArgs e) { }

        #endregion

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Playlist.SelectAll();
        }

        private void OpenPlaylistSettings(object sender, RoutedEventArgs e)
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            var playlistSettings = new PlaylistSettings { Owner = Window.GetWindow(this) };
            playlistSettings.SetCOntrolledObject(this.MainPlaylist);
            playlistSettings.ShowDialog();
        }

        public bool CheckIsReady()
        {
                return this.CaptureController.CheckWriter();
            }

        public void StartCapturing()
        {
            this.CaptureController.SyncStartCapture();
        }

        private void OpenSettingsContextMenu(object sender, RoutedEventArgs e)
        {
            MItem currItem = this._mainList[this.Playlist.SelectedIndex].TagItem;
            this.OpenSettingsMenu(currItem);
        }

        #region General Settings..

        /// <summary>
        /// The row is selected from the item's own SDK index first, so the later writes through
        /// SelectedIndex update the right row.
        /// </summary>
        private void OpenSettingsMenu(MPLATFORMLib.MItem currItem)
        {
            double dur;
            int itemIndex;
            currItem.ItemPosGet(out dur, out itemIndex);
            this.Playlist.SelectedIndex = itemIndex;
            eMItemType type;
            currItem.ItemTypeGet(out type);
            switch (type)
            {
                case eMItemType.eMPIT_File:
                    {
                        var form = new FormFileName { Owner = Window.GetWindow(this) };
                        form.SetControlledObject((MFile)currItem);
                        form.ShowDialog();
                        // After the file dialog closes, the timeline entry is refilled at the same
                        // index, since timelineList is aligned with _mainList.
                        this.timelineList[itemIndex].FillControl(currItem, this.PlaybackController.PlaylisTimeline.GetInterval());
                        break;
                    }

                case eMItemType.eMPIT_Live:
                    {
                        var form = new FormLive { m_pDevice = currItem, Owner = Window.GetWindow(this) };
                        form.ShowDialog();
                        eMState state;
                        ((IMObject)currItem).ObjectStateGet(out state);
                        string name;
                        if (state == eMState.eMS_Running)
                        {
                            string label;
                            int index;
                            ((IMDevice)currItem).DeviceGet("video", out name, out label, out index);
                        }
                        else
                        {
                            name = Properties.Resources.NotConfiguredDevice;
                        }

                        this._mainList[this.Playlist.SelectedIndex].Name = name;
                        this._mainList[this.Playlist.SelectedIndex].TagItem = currItem;
                        break;
                    }

                case eMItemType.eMPIT_Playlist:
                    {
                        var form = new FormPlaylist { MpPlaylist = (IMPlaylist)currItem, Owner = Window.GetWindow(this) };
                        form.ShowDialog();
                        break;
                    }

                case eMItemType.eMPIT_Command:
                    {
                        var form = new FormCommand { MPPlaylistItem = currItem, Owner = Window.GetWindow(this) };
                        form.ShowDialog();
                        string command;
                        string parameters;
                        object pValue;
                        currItem.ItemCommandGet(out command, out parameters, out pValue);
                        this._mainList[this.Playlist.SelectedIndex].Name = command + " " + parameters;
                        this._mainList[this.Playlist.SelectedIndex].TagItem = currItem;
                        break;
                    }
            }

            this.UpdatePositions();
            this.PlaybackController.UpdateInOutDuration(currItem);
            if (this.TitleDisplayPart.enabler)
            {
                this.TitleDisplayPart.UpdateList();
            }
        }

        private void CaptureController_OnUpdateTemplate(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new TemplateItem.PlaylistItemEventArgs(MainUpdateEvent, sender));
        }

        public void UpdateCaptureConfigList()
        {
            this.CaptureController.UpdateConfigList();
        }

        public static readonly RoutedEvent MainUpdateEvent = EventManager.RegisterRoutedEvent("MainUpdateTemplate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplateItem));

        public event RoutedEventHandler MainUpdateTemplate
        {
            add => this.AddHandler(MainUpdateEvent, value);
            remove => this.RemoveHandler(MainUpdateEvent, value);
        }

        private void FrameCatch(object sender, RoutedEventArgs e)
        {
            MFrame lastProcFrame = null;
            if (this.IsLiveOnly)
            {
                this.MainLiveClass?.ObjectFrameGet(out lastProcFrame, string.Empty);
            }
            else
            {
                this.MainPlaylist?.ObjectFrameGet(out lastProcFrame, string.Empty);
            }

            var saveFileDialog = new SaveFileDialog
            {
                Title = Properties.Resources.FrameGrabTitle,
                Filter = "PNG files (*.png)|*.png|JPEG files|*.jpg;*.jpeg|BMP files|*.bmp|TIFF files|*.tiff"
            };

            var result = saveFileDialog.ShowDialog();
            if (result != null && (bool) result)
            {
                lastProcFrame?.FrameVideoSaveToFile(saveFileDialog.FileName);
            }

            if (lastProcFrame != null)
            {
                if (Marshal.IsComObject(lastProcFrame)) Marshal.ReleaseComObject(lastProcFrame);
            }
        }

        #endregion

        #region Mute/unMute Controller when select another tab
        /// <summary>
        /// Stops the preview loop, then disables and closes the preview object. UnMuteMelement
        /// reverses this when the tab is shown again.
        /// </summary>
        public void MuteMelement()
        {
            this.IsThread = false;
            this.AirspacePopup.StaysOpen = false;
            this.AirspacePopup.IsOpen = false;
            try
            {
                if (this.threadPreview != null && this.threadPreview.IsAlive)
                {
                    this.realClose = false;
                    this.IsThread = false;
                }
            }
            catch (Exception ex)
            {
            }

            // realClose starts true and is set false only when a live thread exists. So when no
            // preview thread was ever started, the && stops before threadPreview is dereferenced.
            while (!this.realClose && this.threadPreview.IsAlive)
            {
                // Pumps the dispatcher queue instead of sleeping. The preview thread blocks on a
                // synchronous Dispatcher.Invoke at Send priority, and it can only get back to its
                // IsThread check once that call has run on this UI thread. A Join or Sleep here
                // would leave both threads waiting on each other.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }

            if (this.generalPreview != null)
            {
                this.generalPreview.PreviewEnable(string.Empty, 0, 0);
                this.generalPreview.ObjectClose();
            }

            if (this.AirspacePopup != null)
            {
                this.AirspacePopup.IsOpen = false;
            }
            GC.Collect();
            this.previewCookie = 0;
        }

        public void UnMuteMelement()
        {
            this.AirspacePopup.IsOpen = false;
            this.AirspacePopup.StaysOpen = true;
            this.AirspacePopup.IsOpen = true;
            try
            {
                if (this.threadPreview != null && this.threadPreview.IsAlive)
                {
                    this.realClose = false;
                    this.IsThread = false;
                }
            }
            catch (Exception ex)
            {
            }

            // Stops any loop still running before a new one is started, so two preview threads
            // never share previewCookie.
            while (!this.realClose && this.threadPreview.IsAlive)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }

            // The preview thread starts only when a source was set by SetControlledObject.
            // ReleaseControls sets previewSource to null, which keeps a released tab from
            // restarting it.
            if (this.previewSource != null)
            {
                this.threadPreview = new Thread(this.WpfPreview);
                this.threadPreview.Name = "PreviewThread";
                // Highest priority so the frame pull keeps pace with playback. Its UI work is
                // still serialized through the dispatcher.
                this.threadPreview.Priority = ThreadPriority.Highest;
                this.IsThread = true;
                this.threadPreview.Start();
            }

            // The preview object is restarted on the playlist when there is one, otherwise on the
            // live source. This matches the choice of mainSource.
            if (this.generalPreview != null)
            {
                this.generalPreview.PreviewEnable(string.Empty, 1, 1);
                if (this.MainPlaylist != null)
                {
                    this.generalPreview.ObjectStart(this.MainPlaylist);
                }
                else if (this.MainLiveClass != null)
                {
                    this.generalPreview.ObjectStart(this.MainLiveClass);
                }
            }

            this.AirspacePopup.IsOpen = true;
            this.Timecode.Visibility = Visibility.Visible;

            this.previewCookie = 0;
        }

        #endregion
        private void thread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Manual reset, so the handle stays signaled until it is reset explicitly.
            this.m_hDone.Set();
        }

        public void AddSyncPlugin(MSyncClass sync)
        {
            this.CaptureController.AddSync(sync);
        }

        public string GetTabsNameAndState()
        {
            string name;
            string label;
            int index;
            // The suffix tells renderer tabs (" 1") from capture tabs (" 0").
            if (this._isRenderer)
            {
                this.MainRenderer.DeviceGet("renderer", out name, out label, out index);
                name += " 1";
            }
            else
            {
                this.MainLiveClass.DeviceGet("video", out name, out label, out index);
                name += " 0";
            }

            return name;
        }

        public MainWindow.InternalTab GetTab()
        {
            return new MainWindow.InternalTab
            {
                Playlist = this.tabItemPlayback.Visibility == Visibility.Visible ? this.MainPlaylist : null,
                Live = this.tabItemCapture.Visibility == Visibility.Visible ? this.MainLiveClass : null,
                Renderer = this.MainRenderer
            };
        }

        public string GetOutputName()
        {
            return this.CaptureController.CheckWriterName();
        }

        public void CallPlaylistSettings()
        {
            this.OpenPlaylistSettings(null, null);
        }

        /// <summary>
        /// Tears the tab down in a fixed order. First the preview loop, then capture, the preview
        /// object, the live object, the renderer, the playlist and the writer. Each step has its
        /// own try, so one failure does not skip the steps after it.
        /// </summary>
        public void AbortThread()
        {
            this.AirspacePopup.StaysOpen = false;
            this.AirspacePopup.IsOpen = false;
            this.IsThread = false;
            try
            {
                if (this.threadPreview != null && this.threadPreview.IsAlive)
                {
                    this.realClose = false;
                    this.IsThread = false;
                }
            }
            catch (Exception ex)
            {
            }

            while (!this.realClose && this.threadPreview.IsAlive)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }

            try
            {
                if (this.MainWriter != null)
                {
                    this.CaptureController.Stop();
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                this.generalPreview.ObjectClose();
            }
            catch
            {
            }

            try
            {
                if (this.MainLiveClass != null)
                {
                    try
                    {
                        // A video device named "<None>" marks a tab that has no capture device. In
                        // that case the virtual source is published from the playlist instead of
                        // the live object.
                        this.MainLiveClass.DeviceGet("video", out string deviceName, out _, out _);
                        if (deviceName == "<None>")
                        {
                            this.MainPlaylist.ObjectVirtualSourceCreate(0, "Direct Take Playback Mode", string.Empty);
                        }
                        else
                        {
                            this.MainLiveClass.ObjectVirtualSourceCreate(0, "Direct Take " + deviceName, string.Empty);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        // Plugins are removed only from the object the flags say they were added
                        // to in SetControlledObject.
                        if (this.isLiveCG)
                        {
                            this.MainLiveClass.PluginsRemove(this.MainCharGen);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        if (this.isLiveColors)
                        {
                            this.MainLiveClass.PluginsRemove(this._mainColors);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        if (this.isLiveCC)
                        {
                            this.MainLiveClass.PluginsRemove(this._mainClosedCaptions);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        this.MainLiveClass.ObjectClose();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                if (this.MainRenderer != null)
                {
                    this.MainRenderer.DeviceGet("renderer", out string renderer, out _, out _);
                    // A renderer tab publishes its virtual source from the playlist, named after
                    // the renderer device.
                    this.MainPlaylist.ObjectVirtualSourceCreate(0, "Direct Take " + renderer, string.Empty);

                    this.MainRenderer.ObjectClose();
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                if (this.MainPlaylist != null)
                {
                    try
                    {
                        if (this.isPlaylistCG)
                        {
                            this.MainPlaylist.PluginsRemove(this.MainCharGen);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        if (this.isPlaylistColors)
                        {
                            this.MainPlaylist.PluginsRemove(this._mainColors);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        if (this.isPlaylistCC)
                        {
                            this.MainPlaylist.PluginsRemove(this._mainClosedCaptions);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        this.MainPlaylist.ObjectClose();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                this.MainWriter.ObjectClose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the tab tooltip: state text plus a snapshot of the current frame. The picture is
        /// read as Bgr32 at 96 DPI.
        /// </summary>
        public MainWindow.ToolTipClass GetInformation()
        {
            var returnClass = new MainWindow.ToolTipClass();
            BitmapSource picSour = null;
            var res = string.Empty;
            eMState state;
            if (!this._isRenderer)
            {
                if (this.MainLiveClass != null)
                {
                    string name;
                    string label;
                    int index;
                    this.MainLiveClass.DeviceGet("video", out name, out label, out index);
                    if (name == "<None>")
                    {
                        if (this.MainPlaylist != null)
                        {
                            this.MainPlaylist.ObjectStateGet(out state);
                            string curItemName = Properties.Resources.Nothing;
                            try
                            {
                                this.MainPlaylist.PlaylistGetByIndex(-1, out double d, out curItemName, out MItem newItem);
                            }
                            catch (Exception ex)
                            {
                            }

                            res += Properties.Resources.MVPlaylist + MHelpers.StateToString(state) + Environment.NewLine;
                            res += Properties.Resources.MVCurItem + curItemName + Environment.NewLine;

                            MFrame goodFrame;
                            this.MainPlaylist.ObjectFrameGet(out goodFrame, string.Empty);
                            goodFrame.FrameAVPropsGet(out M_AV_PROPS props);
                            goodFrame.FrameVideoGetBytes(out int pSize, out long pBits);
                            var width = props.vidProps.nWidth;
                            // Height may be reported as negative; only its magnitude is used.
                            var height = Math.Abs(props.vidProps.nHeight);

                            picSour = BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null, new IntPtr(pBits), pSize, props.vidProps.nRowBytes);
                            // The frame is released only after the bitmap has been built from its
                            // pixel pointer.
                            if (Marshal.IsComObject(goodFrame)) Marshal.ReleaseComObject(goodFrame);
                        }
                    }
                    else
                    {
                        this.MainLiveClass.ObjectStateGet(out state);
                        res += Properties.Resources.LiveSource + ": " + MHelpers.StateToString(state) + Environment.NewLine;
                        if (state == eMState.eMS_Running)
                        {
                            this.MainLiveClass.ObjectFrameGet(out MFrame goodFrame, string.Empty);
                            goodFrame.FrameAVPropsGet(out M_AV_PROPS props);
                            goodFrame.FrameVideoGetBytes(out int pSize, out long pBits);
                            var width = props.vidProps.nWidth;
                            var height = Math.Abs(props.vidProps.nHeight);

                            picSour = BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null, new IntPtr(pBits), pSize, props.vidProps.nRowBytes);

                            if (Marshal.IsComObject(goodFrame)) Marshal.ReleaseComObject(goodFrame);
                        }
                    }
                }

                if (this.MainWriter != null)
                {
                    this.MainWriter.ObjectStateGet(out state);
                    var capString = string.Empty;
                    if (state != eMState.eMS_Closed)
                    {
                        this.MainWriter.WriterNameGet(out capString);
                    }

                    if (string.IsNullOrEmpty(capString))
                    {
                        capString = Properties.Resources.Nothing;
                    }

                    res += Properties.Resources.Writer + ": " + MHelpers.StateToString(state) + Environment.NewLine + Properties.Resources.Capturingto + ": " + capString;
                }
            }
            else
            {
                if (this.MainPlaylist != null)
                {
                    this.MainPlaylist.ObjectStateGet(out state);
                    string curItemName = Properties.Resources.Nothing;
                    try
                    {
                        this.MainPlaylist.PlaylistGetByIndex(-1, out double d, out curItemName, out MItem newItem);
                    }
                    catch (Exception ex)
                    {
                    }

                    res += Properties.Resources.MVPlaylist + MHelpers.StateToString(state) + Environment.NewLine;
                    res += Properties.Resources.MVCurItem + curItemName;

                    MFrame goodFrame;
                    this.MainPlaylist.ObjectFrameGet(out goodFrame, string.Empty);
                    goodFrame.FrameAVPropsGet(out M_AV_PROPS props);
                    goodFrame.FrameVideoGetBytes(out int pSize, out long pBits);
                    var width = props.vidProps.nWidth;
                    var height = Math.Abs(props.vidProps.nHeight);

                    picSour = BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null, new IntPtr(pBits), pSize, props.vidProps.nRowBytes);
                    if (Marshal.IsComObject(goodFrame)) Marshal.ReleaseComObject(goodFrame);
                }

                if (this.MainRenderer != null)
                {
                    this.MainRenderer.ObjectStateGet(out state);
                    res += Environment.NewLine + Properties.Resources.Renderer + ": " + MHelpers.StateToString(state);
                }
            }

            returnClass.SourceInfo = res;
            returnClass.SourceImage = picSour;
            return returnClass;
        }

        private void ButtonSetting_OnMouseDown(object sender, MouseButtonEventArgs e) { }

        private void ShowItemInExplorer(object sender, RoutedEventArgs e)
        {
            MItem currItem = this._mainList[this.Playlist.SelectedIndex].TagItem;

            currItem.FileNameGet(out string path);

            // Image-sequence items are stored with a "*.*" pattern, so their folder is opened. Any
            // other path is selected in Explorer.
            if (path.Contains("*.*"))
            {
                try
                {
                    Process.Start(
                        new ProcessStartInfo { FileName = path.Substring(0, path.LastIndexOf("*.*", StringComparison.Ordinal)), UseShellExecute = true, Verb = "open" });
                }
                catch (Exception ex)
                {
                    CustomMessage.Display(Properties.Resources.Cantopenafolder, Window.GetWindow(this));
                }
            }
            else
            {
                var tFile = new FileInfo(path);
                if (tFile.Exists)
                {
                    string command = "/select, \"" + path + "\"";
                    Process.Start("explorer.exe", command);
                }
                else
                {
                    CustomMessage.Display(Properties.Resources.Filedoesnotexisonyourmachine, Window.GetWindow(this));
                }
            }
        }

        private void Grid_ContextMenuOpening(object sender, ContextMenuEventArgs e) { }

        public void StopCapturing()
        {
            this.CaptureController.Stop();
        }

        public void DisableWhileSyncCapturing()
        {
            this.CaptureController.IsEnabled = false;
            this.isSyncStarted = true;
        }

        public void EnableAfterSyncCapturingOver()
        {
            this.CaptureController.IsEnabled = true;
            this.isSyncStarted = false;
        }

        public static string Truncate(string value, int maxChars)
        {
            // Results can reach maxChars + 3 characters: "abcdef" with a limit of 4 gives
            // "abcd...". A null value throws.
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }

        #region ButtonAddTab_Click

        /// <summary>
        /// Offers the other tabs' sources as items for this playlist. The current tab is skipped by
        /// comparing object names: playlist names first, then live names if that throws. When
        /// neither name can be read, both stay null and the tab is skipped as well.
        /// </summary>
        private void ButtonAddTab_Click(object sender, RoutedEventArgs e)
        {
            var foundTabs = MainWindow.GetTabs();
            var rb = new List<RadioButton>();
            if (foundTabs.Count == 1)
            {
                CustomMessage.Display(Properties.Resources.Only1Tab, Window.GetWindow(this));
                return;
            }

            foreach (var tab in foundTabs)
            {
                string tabNumber = null,
                    tabNumber2 = null;
                try
                {
                    tab.Playlist?.ObjectNameGet(out tabNumber2);
                    this.MainPlaylist?.ObjectNameGet(out tabNumber);
                }
                catch (Exception ex)
                {
                    try
                    {
                        tab.Live?.ObjectNameGet(out tabNumber2);
                        this.MainLiveClass?.ObjectNameGet(out tabNumber);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (tabNumber == tabNumber2)
                {
                    continue;
                }

                var tabType = string.Empty;
                if (tab.Live != null)
                {
                    tab.Live.DeviceGet("video", out tabType, out _, out _);
                }
                else if (tab.Renderer != null)
                {
                    tab.Renderer.DeviceGet("renderer", out tabType, out _, out _);
                }

                // A playback-only tab offers its playlist. Any other tab offers its live source
                // and its playlist as separate choices.
                if (tabType == "<None>")
                {
                    rb.Add(new RadioButton { Content = Truncate(tab.Header, 45), Margin = new Thickness(5, 0, 0, 0), Tag = tab.Playlist, GroupName = "TabListGroup" });
                }
                else
                {
                    if (tab.Live != null)
                    {
                        rb.Add(new RadioButton { Content = Truncate(tab.Header, 45), Margin = new Thickness(5, 0, 0, 0), Tag = tab.Live, GroupName = "TabListGroup" });
                    }

                    if (tab.Playlist != null)
                    {
                        rb.Add(new RadioButton { Content = Truncate(tab.Header, 45), Margin = new Thickness(5, 0, 0, 0), Tag = tab.Playlist, GroupName = "TabListGroup" });
                    }
                }
            }

            var tabMenu = new AddTabMenu();
            tabMenu.SetControlledObject(rb);
            tabMenu.Owner = Window.GetWindow(this);
            tabMenu.ShowDialog();
            if (tabMenu.ReturnedSource == null)
            {
                return;
            }

            ((IMObject)tabMenu.ReturnedSource).ObjectNameGet(out string url);
            var thr = new Thread(() => this.AddTabItem("mp://" + url, tabMenu.tabName)) { Name = "AddTabItemThread", Priority = ThreadPriority.BelowNormal };
            thr.Start();
            if (this.TitleDisplayPart.enabler)
            {
                this.TitleDisplayPart.UpdateList();
            }
        }

        private void AddTabItem(string url, string tabName)
        {
            MItem pLive;
            if (this.MainPlaylist == null)
            {
                return;
            }

            var insertIndex = -1;
            this.MainPlaylist.PlaylistAdd(null, url, string.Empty, ref insertIndex, out pLive);

            if (this._mainList.Count == 0)
            {
                this.PlaybackController.PlaylisTimeline.CalculateInterval(pLive);
            }

            TimelineItem item = null;
            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                item = new TimelineItem();
                item.Tag = pLive;
                item.FillControl(pLive, this.PlaybackController.PlaylisTimeline.GetInterval());
            }), null);

            var newItem = new PlaylistItem
            {
                Name = Truncate(tabName, 45),
                TagItem = pLive,
                IsFile = false,
                IsInternalSync = false
            };
            pLive.ItemPosGet(out double dDuration, out int itemIndex);
            var time = TimeSpan.FromSeconds(dDuration);
            newItem.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";

            pLive.ItemPlayTimeGet(out dDuration);
            newItem.Lenght = dDuration;

            this.Playlist.Dispatcher.Invoke(new Action(() =>
            {
                this._mainList.Add(newItem);
                this.timelineList.Add(item);
            }), null);

            this.UpdatePositions();
        }

        #endregion

        private void CaptureController_OnUpdateTabColor(object sender, RoutedEventArgs e)
        {
            this.tabItemCapture.Background = (System.Windows.Media.Brush)e.OriginalSource;
        }

        private void ButtonTagSetting_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button)) return;
                this.OpenFileTrimmerForCapturedItem(button.Tag.ToString());
        }

        private void OpenFileTrimmerForCapturedItem(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var form = new CapturedFileEditor();
            form.IsPWR = true;
            form.Owner = Window.GetWindow(this);
            form.SetControlledObjectCapture(path);
            form.ShowDialog();
        }

        private void ProtectContent()
        {
        }

        public string GetDestination()
        {
            return this.CaptureController.GetDestination();
        }

        public bool CheckIsMulticapturing()
        {
            return this.CaptureController.CheckMultiCapturing();
        }

        #region Capture Contol
        #region Capture ContextMenu

        private void CapturedDataGrid_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var elementUnderMouse = Mouse.DirectlyOver as DependencyObject;
            if (elementUnderMouse != null && !elementUnderMouse.ToString().Contains("ScrollViewer"))
            {
                try
                {
                    string path = this._capturedList[this.CapturedDataGrid.SelectedIndex].FullPath;
                    if (!string.IsNullOrEmpty(path))
                    {
                        var form = new CapturedFileEditor();
                        form.IsPWR = true;
                        form.Owner = Window.GetWindow(this);
                        form.SetControlledObjectCapture(path);
                        form.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Restores the captured-files list saved for this tab's video device. The layout is a
        /// CapturedFiles root holding Device elements, each holding CapturedItem elements.
        /// Attributes are read by position, so the order must stay Name, Path, Duration, Lenght, as
        /// CollectCapturedFiles writes them.
        /// </summary>
        private void LoadCapturedFiles()
        {
            string savedPath = Properties.Settings.Default.SavedCapturedLists;
            if (!string.IsNullOrEmpty(savedPath))
            {
                var doc = new XmlDocument();
                doc.LoadXml(savedPath);
                if (this.MainLiveClass != null)
                {
                    this.MainLiveClass.DeviceGet("video", out string devGuid, out _, out _);
                    // Tabs without a capture device have no saved list.
                    if (devGuid != "<None>")
                    {
                        XmlNode elDevice = doc.SelectSingleNode("/CapturedFiles");
                        foreach (XmlNode device in elDevice.ChildNodes)
                        {
                            if (device.Name != "Device" || device.Attributes?[0].Value != devGuid)
                            {
                                continue;
                            }

                            foreach (XmlNode curItem in device.ChildNodes)
                            {
                                if (curItem.Attributes == null)
                                {
                                    continue;
                                }

                                var f = new FileInfo(curItem.Attributes[1].Value);
                                // Entries whose file no longer exists are skipped but stay in the
                                // saved XML.
                                if (!f.Exists)
                                {
                                    continue;
                                }

                                var item = new CapturedItems
                                {
                                    FullPath = curItem.Attributes[1].Value,
                                    FileName = curItem.Attributes[0].Value,
                                    Duration = curItem.Attributes[2].Value
                                };

                                try
                                {
                                    // Entries with only three attributes have no length and get 0.
                                    item.Lenght = curItem.Attributes.Count == 4 ? Convert.ToDouble(curItem.Attributes[3].Value, CultureInfo.InvariantCulture) : 0;
                                }
                                catch
                                {
                                    item.Lenght = 0;
                                }

                                // A Duration of "REC" was saved while recording was still running.
                                // The real length is read by opening the file, and any failure
                                // leaves "REC" in place.
                                if (item.Duration == "REC")
                                {
                                    try
                                    {
                                        var newFile = new MFileClass();
                                        try
                                        {
                                            newFile.FileNameSet(item.FullPath, string.Empty);
                                            newFile.ObjectStart(null);
                                            newFile.FileInOutGet(out double d, out d, out double dur);

                                            item.Duration = MHelpers.PosToReadableString(dur);
                                            item.Lenght = dur;
                                        }
                                        finally
                                        {
                                            newFile.ObjectClose();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                this._capturedList.Add(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes this tab's captured files back into the shared settings XML. Entries for other
        /// devices are kept unchanged.
        /// </summary>
        public void CollectCapturedFiles()
        {
            if (this._capturedList == null)
            {
                return;
            }

            if (this._capturedList.Count > 0 || !string.IsNullOrEmpty(Properties.Settings.Default.SavedCapturedLists))
            {
                string savedPath = Properties.Settings.Default.SavedCapturedLists;
                // Nothing saved yet, so a fresh document is built. When the tab has no capture
                // device, only an empty root is saved.
                if (string.IsNullOrEmpty(savedPath))
                {
                    var doc = new XmlDocument();
                    XmlNode el = doc.CreateElement("CapturedFiles");
                    doc.AppendChild(el);
                    if (this.MainLiveClass != null)
                    {
                        this.MainLiveClass.DeviceGet("video", out string devGuid, out _, out _);
                        if (devGuid != "<None>")
                        {
                            XmlNode newNode = doc.CreateElement("Device");
                            XmlAttribute newNodeAttr = doc.CreateAttribute("Name");
                            newNodeAttr.Value = devGuid;
                            newNode.Attributes.Append(newNodeAttr);

                            foreach (CapturedItems curItem in this._capturedList)
                            {
                                XmlNode newChildNode = doc.CreateElement("CapturedItem");
                                XmlAttribute newChildNodeAttr1 = doc.CreateAttribute("Name");
                                newChildNodeAttr1.Value = curItem.FileName;
                                newChildNode.Attributes.Append(newChildNodeAttr1);
                                XmlAttribute newChildNodeAttr2 = doc.CreateAttribute("Path");
                                newChildNodeAttr2.Value = curItem.FullPath;
                                newChildNode.Attributes.Append(newChildNodeAttr2);
                                XmlAttribute newChildNodeAttr3 = doc.CreateAttribute("Duration");
                                newChildNodeAttr3.Value = curItem.Duration;
                                newChildNode.Attributes.Append(newChildNodeAttr3);
                                XmlAttribute newChildNodeAttr4 = doc.CreateAttribute("Lenght");
                                newChildNodeAttr4.Value = curItem.Lenght.ToString(CultureInfo.InvariantCulture);
                                newChildNode.Attributes.Append(newChildNodeAttr4);

                                newNode.AppendChild(newChildNode);
                            }

                            el.AppendChild(newNode);
                        }
                    }

                    Properties.Settings.Default.SavedCapturedLists = doc.InnerXml.ToString();
                    Properties.Settings.Default.Save();
                }
                else
                {
                    if (this.MainLiveClass != null)
                    {
                        this.MainLiveClass.DeviceGet("video", out string devGuid, out _, out _);
                        if (devGuid != "<None>")
                        {
                            var doc = new XmlDocument();
                            doc.LoadXml(savedPath);
                            var isFoundDevice = false;
                            XmlNode elDevice = doc.SelectSingleNode("/CapturedFiles");
                            foreach (XmlNode device in elDevice.ChildNodes)
                            {
                                if (device.Name != "Device" || device.Attributes[0].Value != devGuid)
                                {
                                    continue;
                                }

                                isFoundDevice = true;
                                // Drops saved entries whose file still exists but is no longer in
                                // the list, meaning the user removed them. Entries whose file is
                                // gone are kept; LoadCapturedFiles skips those. The child list is
                                // copied first because RemoveChild changes ChildNodes.
                                foreach (XmlNode childDevice in device.ChildNodes.Cast<XmlNode>().ToList())
                                {
                                    if (childDevice.Attributes != null && File.Exists(childDevice.Attributes[1].Value) && this._capturedList.All(c => c.FullPath != childDevice.Attributes[1].Value))
                                    {
                                        device.RemoveChild(childDevice);
                                    }
                                }

                                foreach (CapturedItems curItem in this._capturedList)
                                {
                                    var isFoundInXml = false;
                                    foreach (XmlNode childDevice in device.ChildNodes)
                                    {
                                        if (childDevice.Attributes == null)
                                        {
                                            continue;
                                        }

                                        var cmp = childDevice.Attributes[1].Value;
                                        if (curItem.FullPath != cmp)
                                        {
                                            continue;
                                        }

                                        childDevice.Attributes[0].Value = curItem.FileName;
                                        childDevice.Attributes[1].Value = curItem.FullPath;
                                        childDevice.Attributes[2].Value = curItem.Duration;
                                        try
                                        {
                                            // Older entries may lack the fourth attribute, so it
                                            // is appended rather than indexed.
                                            if (childDevice.Attributes.Count > 3)
                                            {
                                                childDevice.Attributes[3].Value = curItem.Lenght.ToString(CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                var newAttr = doc.CreateAttribute("Lenght");
                                                newAttr.Value = curItem.Lenght.ToString(CultureInfo.InvariantCulture);
                                                childDevice.Attributes.Append(newAttr);
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        isFoundInXml = true;

                                        break;
                                    }

                                    if (isFoundInXml)
                                    {
                                        continue;
                                    }

                                    XmlNode newChildNode = doc.CreateElement("CapturedItem");
                                    XmlAttribute newChildNodeAttr1 = doc.CreateAttribute("Name");
                                    newChildNodeAttr1.Value = curItem.FileName;
                                    if (newChildNode.Attributes != null)
                                    {
                                        newChildNode.Attributes.Append(newChildNodeAttr1);

                                        XmlAttribute newChildNodeAttr2 = doc.CreateAttribute("Path");
                                        newChildNodeAttr2.Value = curItem.FullPath;
                                        newChildNode.Attributes.Append(newChildNodeAttr2);
                                        XmlAttribute newChildNodeAttr3 = doc.CreateAttribute("Duration");
                                        newChildNodeAttr3.Value = curItem.Duration;
                                        newChildNode.Attributes.Append(newChildNodeAttr3);
                                        XmlAttribute newChildNodeAttr4 = doc.CreateAttribute("Lenght");
                                        newChildNodeAttr4.Value = curItem.Lenght.ToString(CultureInfo.InvariantCulture);
                                        newChildNode.Attributes.Append(newChildNodeAttr4);
                                    }

                                    device.AppendChild(newChildNode);
                                }
                            }

                            // First save for this device: a new Device element is appended under
                            // the root.
                            if (!isFoundDevice && devGuid != "<None>")
                            {
                                XmlNode newNode = doc.CreateElement("Device");
                                XmlAttribute newNodeAttr = doc.CreateAttribute("Name");
                                newNodeAttr.Value = devGuid;
                                newNode.Attributes.Append(newNodeAttr);

                                foreach (CapturedItems curItem in this._capturedList)
                                {
                                    XmlNode newChildNode = doc.CreateElement("CapturedItem");
                                    XmlAttribute newChildNodeAttr1 = doc.CreateAttribute("Name");
                                    newChildNodeAttr1.Value = curItem.FileName;
                                    if (newChildNode.Attributes != null)
                                    {
                                        newChildNode.Attributes.Append(newChildNodeAttr1);
                                        XmlAttribute newChildNodeAttr2 = doc.CreateAttribute("Path");
                                        newChildNodeAttr2.Value = curItem.FullPath;
                                        newChildNode.Attributes.Append(newChildNodeAttr2);
                                        XmlAttribute newChildNodeAttr3 = doc.CreateAttribute("Duration");
                                        newChildNodeAttr3.Value = curItem.Duration;
                                        newChildNode.Attributes.Append(newChildNodeAttr3);
                                        XmlAttribute newChildNodeAttr4 = doc.CreateAttribute("Lenght");
                                        newChildNodeAttr4.Value = curItem.Lenght.ToString(CultureInfo.InvariantCulture);
                                        newChildNode.Attributes.Append(newChildNodeAttr4);
                                    }

                                    newNode.AppendChild(newChildNode);
                                }

                                elDevice.AppendChild(newNode);
                            }

                            Properties.Settings.Default.SavedCapturedLists = doc.InnerXml.ToString();
                            Properties.Settings.Default.Save();
                        }
                    }
                }
            }
        }

        private void RemoveContextItem_Captured_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._capturedList.Remove(this._capturedList[this.CapturedDataGrid.SelectedIndex]);
            }
            catch (Exception ex)
            {
            }
        }

        private void CapturedDataGrid_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                try
                {
                    // The selection is copied first because removing rows from the source changes
                    // SelectedItems during the loop.
                    IList selectedItems = this.CapturedDataGrid.SelectedItems.Cast<object>().ToList();
                    foreach (var item in selectedItems)
                    {
                        this._capturedList.Remove((CapturedItems)item);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        #endregion

        private void SelectAllCaptured_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.CapturedDataGrid.SelectAll();
        }

        private void SortNameCapturedItems(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._capturedList, (x, y) => string.Compare(x.FileName, y.FileName, StringComparison.Ordinal), ListSortDirection.Ascending);
        }

        private void SortNameCapturedItemsDesc(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._capturedList, (x, y) => string.Compare(x.FileName, y.FileName, StringComparison.Ordinal), ListSortDirection.Descending);
        }

        private void SortLenghtCapturedItems(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._capturedList, (x, y) => x.Lenght.CompareTo(y.Lenght), ListSortDirection.Ascending);
        }

        private void SortLenghtCapturedItemsDesc(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._capturedList, (x, y) => x.Lenght.CompareTo(y.Lenght), ListSortDirection.Descending);
        }

        private void SortNamePlaylistItems(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._mainList, (x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal), ListSortDirection.Ascending);
            var thr = new Thread(this.SortPlaylist) { Name = "SortPlaylist", Priority = ThreadPriority.BelowNormal };
            thr.Start();
        }

        /// <summary>
        /// _mainList has already been sorted on the UI thread. This reorders the SDK playlist and
        /// timelineList to match it. Sorted items are taken from last to first, and each is moved
        /// to the front. Positions below count hold items already moved, so the search starts at
        /// count. Example: sorted [A,B,C] and SDK [C,A,B] give [C,A,B], then [B,C,A], then [A,B,C].
        /// </summary>
        private void SortPlaylist()
        {
            if (this.MainPlaylist == null)
            {
                return;
            }

            for (var count = 0; count < this._mainList.Count; count++)
            {
                MItem itemToMove = this._mainList[this._mainList.Count - 1 - count].TagItem;
                for (var j = count; j < this._mainList.Count; j++)
                {
                    this.MainPlaylist.PlaylistGetByIndex(j, out double temp, out string temp1, out MItem newItem);
                    if (!Equals(newItem, itemToMove))
                    {
                        continue;
                    }

                    this.MainPlaylist.PlaylistReorder(j, -this._mainList.Count);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                            // Mirrors the SDK move to the front so timelineList stays aligned with
                            // _mainList.
                            var timelineItem = this.timelineList[j];
                            this.timelineList.RemoveAt(j);
                            this.timelineList.Insert(0, timelineItem);
                    }));
                }
            }

            this.UpdatePositions();
        }

        private void SortNamePlaylistItemsDesc(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._mainList, (x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal), ListSortDirection.Descending);
            var thr = new Thread(this.SortPlaylist) { Name = "SortPlaylist", Priority = ThreadPriority.BelowNormal };
            thr.Start();
        }

        private void SortLenghtPlaylistItems(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._mainList, (x, y) => x.Lenght.CompareTo(y.Lenght), ListSortDirection.Ascending);
            var thr = new Thread(this.SortPlaylist) { Name = "SortPlaylist", Priority = ThreadPriority.BelowNormal };
            thr.Start();
        }

        private void SortLenghtPlaylistItemsDesc(object sender, RoutedEventArgs e)
        {
            StaticClass.Sort(this._mainList, (x, y) => x.Lenght.CompareTo(y.Lenght), ListSortDirection.Descending);
            var thr = new Thread(this.SortPlaylist) { Name = "SortPlaylist", Priority = ThreadPriority.BelowNormal };
            thr.Start();
        }

        private void Playlist_DragOver(object sender, DragEventArgs e) { }

        private void GeneralControl_OnPreviewMouseDown(object sender, MouseButtonEventArgs e) { }

        private void ShowHideVideo(object sender, RoutedEventArgs e)
        {
                // A checked button hides the video, and an unset state shows it.
                int flag = this.ShowVideoButton.IsChecked != true ? 1 : 0;

                if (flag == 0)
                {
                    this.FormsHost.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.FormsHost.Visibility = Visibility.Visible;
                }

                this.generalPreview?.PreviewEnable(string.Empty, 0, flag);
        }

        private void DeinterlacePreviewItem_OnClick(object sender, RoutedEventArgs e)
        {
            this.isDeintelaced = !this.isDeintelaced;
            if (this.generalPreview != null)
            {
                // Passed as "True" or "False" from bool.ToString.
                this.generalPreview.PropsSet("deinterlace", this.isDeintelaced.ToString());
            }

            this.DeinterlacePreviewItem.IsChecked = this.isDeintelaced;
        }

        private void OpenCapturedFile(object sender, RoutedEventArgs e)
        {
                string path = this._capturedList[this.CapturedDataGrid.SelectedIndex].FullPath;

                if (string.IsNullOrEmpty(path))
                    return;

                var form = new CapturedFileEditor { IsPWR = true, Owner = Window.GetWindow(this) };
                form.SetControlledObjectCapture(path);
                form.ShowDialog();
        }

        #endregion

        public void RemoveSyncplugin(MSyncClass mObjSync)
        {
            this.CaptureController.RemoveSync(mObjSync);
        }

        public void RemoveUnusedTabs(bool isRenderer, string devManufacturer)
        {
            // Renderer tabs lose the capture page. Other tabs keep playback and title pages only
            // when their manufacturer is "Playlist".
            if (isRenderer)
            {
                this.tabControl1.Items.Remove(this.tabItemCapture);
            }
            else
            {
                if (devManufacturer != "Playlist")
                {
                    this.tabControl1.Items.Remove(this.tabItemPlayback);
                    this.tabControl1.Items.Remove(this.tabItemTitleDisplay);
                }
            }
        }

		private void ResizePreview()
        {
            if (this.generalPreview != null)
            {
                this.generalPreview.PreviewWindowSet(string.Empty, this.PreviewPanel.Handle.ToInt32());
            }
        }

        private void OverlayRectangle_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            this.Preview_ContextMenuOpening(null, null);
        }

        private void GeneralControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// The preview window is rebound to the panel handle on every host resize.
        /// </summary>
        private void FormsHost_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ResizePreview();
        }

        private void rectangle1_Loaded(object sender, RoutedEventArgs e)
        {
            this.AirspacePopup.IsOpen = false;
            this.AirspacePopup.ParentWindow = Window.GetWindow(this);
            this.AirspacePopup.IsTopmost = false;
            this.AirspacePopup.IsOpen = true;
        }

        /// <summary>
        /// Duration is display text, possibly "REC", and Lenght is numeric. These properties raise
        /// no PropertyChanged, so the grid only refreshes if OnPropertyChanged is called.
        /// </summary>
        public class CapturedItems : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                this.PropertyChanged?.Invoke(this, e);
            }

            public string Duration { get; set; }

            public string FileName { get; set; }

            public string FullPath { get; set; }

            public double Lenght { get; set; }
        }

        /// <summary>
        /// Position, Name and TagItem notify the list when they change; IsFile, IsInternalSync and
        /// Lenght do not.
        /// </summary>
        public class PlaylistItem : INotifyPropertyChanged
        {
            private string _position;
            private string _name;
            private MItem _tagItem;

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                this.PropertyChanged?.Invoke(this, e);
            }

            public bool IsFile { get; set; }

            public bool IsInternalSync { get; set; }

            public string Position
            {
                get
                {
                    return this._position;
                }

                set
                {
                    this._position = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Position"));
                }
            }

            public string Name
            {
                get
                {
                    return this._name;
                }

                set
                {
                    this._name = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                }
            }

            public MItem TagItem
            {
                get
                {
                    return this._tagItem;
                }

                set
                {
                    this._tagItem = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("TagItem"));
                }
            }

            public double Lenght { get; set; }
        }
    }
}
