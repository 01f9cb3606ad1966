/*
 * Drives an MPLATFORMLib playlist from a WPF control. Buttons start, pause, stop, change the rate,
 * step between items and write in/out points, and a 100 ms DispatcherTimer copies item and
 * playlist positions into the slider and the labels. SetControlledObject must run first, because
 * it stores the playlist and hooks its OnEvent and the timer, and nearly every handler
 * dereferences _mainPlaylist. Playlist events reload CurrentItem and reset the slider range from
 * its in/out points, which sets _pointIn and _currentDuration for the timer, seeking and thumbnail
 * code. Slider values are positions relative to _pointIn, and code that writes the slider detaches
 * Slider_ValueChanged first so that writing it does not seek.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MPLATFORMLib;
using Label = System.Windows.Controls.Label;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace BrinoVio
{
    public partial class PlaybackControl
    {
        #region Events

        /// <summary>
        /// Bubbling routed event raised after the in/out points of the edited item have been
        /// written, so ancestor elements can refresh their durations.
        /// </summary>
        public static readonly RoutedEvent UpdateDurationsEvent = EventManager.RegisterRoutedEvent("UpdateDurations", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PlaybackControl));

        /// <summary>
        /// CLR wrapper that lets XAML and code attach handlers to UpdateDurationsEvent through
        /// AddHandler and RemoveHandler.
        /// </summary>
        public event RoutedEventHandler UpdateDurations
        {
            add { AddHandler(UpdateDurationsEvent, value); }
            remove { RemoveHandler(UpdateDurationsEvent, value); }
        }


        #endregion

        /// <summary>
        /// Item the playlist is on, fetched in the "switch" handler. It stays null until the first
        /// switch, and the timer, seeking and thumbnail code skip their item calls while it is
        /// null.
        /// </summary>
        public MItem CurrentItem;
        /// <summary>
        /// Duration shown in the position label and used to space thumbnails in FillPopup. After a
        /// switch it holds the segment length, out point minus in point.
        /// </summary>
        private double _currentDuration;
        /// <summary>
        /// In point of CurrentItem in seconds. Slider value 0 maps to this file position, so file
        /// position = slider value + _pointIn.
        /// </summary>
        private double _pointIn;
        private MPlaylistClass _mainPlaylist;
        /// <summary>
        /// Set from the randomizer toggle. When true, GoNext picks a random index and an EOF event
        /// jumps to another item.
        /// </summary>
        private bool _isShuffle;

        #region Popup Gui Properties

        /// <summary>
        /// Thumbnail cache with 11 slots, 0 to 10, one for each tenth of the item starting at its
        /// in point. Popuper fills it on mouse enter, and the mouse X position picks the slot.
        /// </summary>
        private readonly BitmapSource[] popupImages = new BitmapSource[11];
        /// <summary>
        /// Bitmap shown in the popup. FillPopup writes its result here instead of returning it.
        /// </summary>
        private BitmapSource _bSource;

        #endregion
        /// <summary>
        /// Polls positions once SetControlledObject has set the 100 ms interval and hooked the tick
        /// handler.
        /// </summary>
        private readonly DispatcherTimer _playlistTimer = new DispatcherTimer();
        private int _previousPosition = -1;

        /// <summary>
        /// Rebuilds all thumbnails synchronously. The cache is cleared first so a failed fetch
        /// leaves an empty slot rather than a frame from the previous item. Slot i is taken at
        /// _pointIn + duration/10*i: with in 5 s and duration 60 s, frames come from 5, 11, 17 … 65
        /// s. With no item, duration stays 0.
        /// </summary>
        private void Popuper()
        {
            for (int l = 0; l < popupImages.Length; l++)
            {
                popupImages[l] = null;
            }                       
            double duration = 0f;
            if (CurrentItem != null)
            {
                CurrentItem.ItemPlayTimeGet(out duration);
            }
            for (int i = 0; i < popupImages.Length; i++)
            {
                MFrame mFrame = null;

                // If the file frame cannot be read, the playlist's current object frame is used
                // for the slot. If that also throws, the slot stays null.
                try
                {
                    if (CurrentItem != null) CurrentItem.FileFrameGet(_pointIn + duration/10f*i, 0, out mFrame);
                }
                catch (Exception)
                {
                    try
                    {
                        _mainPlaylist.ObjectFrameGet(out mFrame, "");
                    }
                    catch
                    {
                        mFrame = null;
                    }

                }

                if (mFrame != null)
                {
                    int length;
                    long pArray;
                    // The buffer pointer arrives as a long and is wrapped in an IntPtr for
                    // BitmapSource.Create, together with its byte length.
                    mFrame.FrameVideoGetBytes(out length, out pArray);
                    M_AV_PROPS mAvProps;
                    mFrame.FrameAVPropsGet(out mAvProps);
                    // The row stride comes from nRowBytes. nHeight may be negative, so Math.Abs
                    // keeps the bitmap height positive.
                    Int32 stride = mAvProps.vidProps.nRowBytes;
                    IntPtr p = new IntPtr(pArray);

                    try
                    {
                        // The frame is read as 32-bit BGR at 72 dpi. If creation fails, the slot
                        // stays null and the popup shows black.
                        popupImages[i] = BitmapSource.Create(mAvProps.vidProps.nWidth, Math.Abs(mAvProps.vidProps.nHeight),
                                                             72, 72, PixelFormats.Bgr32, null, p, length, stride);
                    }
                    catch (Exception)
                    {
                    }
                   
                }
                else
                {
                    popupImages[i] = null;
                }
                try
                {
                    if (popupImages[i] != null)
                    {
                        // Freezing makes the WPF bitmap immutable, so it can be reused as an
                        // ImageBrush source without change tracking.
                        popupImages[i].Freeze();
                    }
                }
                catch (Exception)
                {
                }
                if (mFrame != null)
                {
                    // The COM frame is released in every iteration so up to 11 frames are not held
                    // until garbage collection.
                    if (Marshal.IsComObject(mFrame)) Marshal.ReleaseComObject(mFrame);
                }
            }
        }

        /// <summary>
        /// Dispatches playlist events by name. The "switch" handler swallows all exceptions, while
        /// the EOL and stop handlers do not.
        /// </summary>
        private void MainPlaylist_OnEvent(string bsChannelId, string bsEventName, string bsEventParam, object pEventObject)
        {
            // The playlist moved to another item: fetch it, read its in/out points and repeat
            // flag, then rebuild the slider range.
            if (bsEventName == "switch" && bsEventParam == "to")
            {
                try
                {
                    int nCount;
                    double mPlayListDuration;
                    _mainPlaylist.PlaylistGetCount(out nCount, out mPlayListDuration);
                    double nDu;
                    string bsLocation;
                    double fileOut = 0f;
                    if (nCount > 0)
                    {
                        // Index -1 is passed to fetch the current item into CurrentItem.
                        _mainPlaylist.PlaylistGetByIndex(-1, out nDu, out bsLocation, out CurrentItem);
                        if (CurrentItem != null)
                        {
                            double itemPos;
                            int itemIndex;
                            CurrentItem.ItemPosGet(out itemPos, out itemIndex);
                            // Fills _pointIn, the out point and _currentDuration directly from the
                            // item.
                            CurrentItem.FileInOutGet(out _pointIn, out fileOut, out _currentDuration);
                            string loop;
                            ((IMProps) CurrentItem).PropsGet("loop", out loop);
                            // The repeat toggle mirrors the item's "loop" property. It is checked
                            // unless the value is empty, "0" or "false".
                            ButtonRepeat.IsChecked = !string.IsNullOrEmpty(loop) && loop != "0" && loop != "false";
                        }
                    }
                    // Both handlers are detached while the range is reset, so setting Value to 0
                    // does not trigger Slider_ValueChanged and seek.
                    PositionSlider.ValueChanged -= Slider_ValueChanged;
                    _playlistTimer.Tick -= playlistTimer_Tick;
                    // An out point of 0, or one not after the in point, means "to the end".
                    // Example: in 10, out 0, duration 120 gives fileOut 120, _currentDuration 110
                    // and slider maximum 110.
                    fileOut = fileOut > _pointIn ? fileOut : _currentDuration;
                    _currentDuration = fileOut - _pointIn;
                    PositionSlider.Maximum = fileOut - _pointIn;
                    PositionSlider.SmallChange = 1d;
                    PositionSlider.Value = 0d;
                    // The step is at least 10 s or a tenth of the segment: a 60 s segment gives
                    // 10, a 300 s segment gives 30.
                    PositionSlider.LargeChange = Math.Max(10f, _currentDuration / 10f);
                    _playlistTimer.Tick += playlistTimer_Tick;
                    PositionSlider.ValueChanged += Slider_ValueChanged;
                }
                catch (Exception)
                {
                }
            }

            // In shuffle mode the end of a file goes through ButtonNext_Click, so GoNext chooses a
            // random item.
            if (bsEventName == "EOF" && _isShuffle)
            {
                ButtonNext_Click(null, null);
            }

            // End of list: with an empty playlist the timer stops and both labels read zero. In
            // every case the slider returns to 0 without seeking.
            if (bsEventName == "EOL")
            {
                int nCount;
                double mPlayListDuration;
                _mainPlaylist.PlaylistGetCount(out nCount, out mPlayListDuration);
                if (nCount == 0)
                {
                    _playlistTimer.Stop();
                    PositionLabel.Content = "00:00:00 / 00:00:00";
                    PositionPlaylist.Content = "00:00:00 / 00:00:00";
                }
                PositionSlider.ValueChanged -= Slider_ValueChanged;
                _playlistTimer.Tick -= playlistTimer_Tick;
                PositionSlider.Value = 0d;
                _playlistTimer.Tick += playlistTimer_Tick;
                PositionSlider.ValueChanged += Slider_ValueChanged;
            }

            // Stop events from channels whose id contains "MPlaylist" are handled the same way as
            // EOL.
            if (bsChannelId.Contains("MPlaylist") && bsEventName == "stop")
            {
                int nCount;
                double mPlayListDuration;
                _mainPlaylist.PlaylistGetCount(out nCount, out mPlayListDuration);
                if (nCount == 0)
                {
                    _playlistTimer.Stop();
                    PositionLabel.Content = "00:00:00 / 00:00:00";
                    PositionPlaylist.Content = "00:00:00 / 00:00:00";
                }
                PositionSlider.ValueChanged -= Slider_ValueChanged;
                _playlistTimer.Tick -= playlistTimer_Tick;
                PositionSlider.Value = 0d;
                _playlistTimer.Tick += playlistTimer_Tick;
                PositionSlider.ValueChanged += Slider_ValueChanged;
            }
        }

        /// <summary>
        /// Fills the parameter panel for an item. The item is stored in ParameterGrid.Tag so the
        /// in/out buttons know which item to edit. Live items get 0 for both points, and other
        /// items also get their duration and input video and audio formats.
        /// </summary>
        public void UpdateControl(MItem item)
        {
            ParameterGrid.Tag = item;
            eMItemType itemType;
            item.ItemTypeGet(out itemType);
            Parameters.Text = BrinoVio.Properties.Resources.PLItemType + " " + MHelpers.TypeToString(itemType)+". ";
            if (itemType != eMItemType.eMPIT_Live)
            {
                double itemInPoint, fileOut, mDuration;
                item.FileInOutGet(out itemInPoint, out fileOut, out mDuration);
                TextBoxInPoint.Text = MHelpers.PosToString(itemInPoint);
                // An out point of 0 is shown as the full duration.
                if (fileOut == 0f) fileOut = mDuration;
                TextBoxOutPoint.Text = MHelpers.PosToString(fileOut);
                int mainInput;
                M_VID_PROPS mVidProps;
                M_AUD_PROPS mAudProps;
                string bsLocation;
                item.FormatVideoGet(eMFormatType.eMFT_Input, out mVidProps, out mainInput, out bsLocation);
                item.FormatAudioGet(eMFormatType.eMFT_Input, out mAudProps, out mainInput, out bsLocation);
                string mDur;
                // Duration is formatted through a DateTime built from the ticks: 3725.5 s becomes
                // 01:02:05.500.
                TimeSpan span = TimeSpan.FromSeconds(mDuration);
                var dateTimeForDuration = new DateTime(span.Ticks);
                mDur = dateTimeForDuration.ToString("HH:mm:ss.fff");
                Parameters.Text += BrinoVio.Properties.Resources.PLDur + mDur + Environment.NewLine +
                                   BrinoVio.Properties.Resources.PLVideo + MHelpers.ToString(mVidProps)+Environment.NewLine +
                                   BrinoVio.Properties.Resources.PLAudio + MHelpers.ToString(mAudProps);
            }
            else
            {
                TextBoxInPoint.Text = MHelpers.PosToString(0d);
                TextBoxOutPoint.Text = MHelpers.PosToString(0d);
            }
        }

        /// <summary>
        /// Builds the XAML-defined children. No playlist is attached until SetControlledObject
        /// runs.
        /// </summary>
        public PlaybackControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unhooks the previous playlist and stops and unhooks the timer first, so handlers are
        /// never attached twice. A null argument leaves the control detached with the timer
        /// stopped.
        /// </summary>
        public void SetControlledObject(MPlaylistClass playlist)
        {
            if (_mainPlaylist != null)
                _mainPlaylist.OnEvent -= MainPlaylist_OnEvent;
            _playlistTimer.Stop();
            _playlistTimer.Tick -= playlistTimer_Tick;
            _mainPlaylist = playlist;
            if (_mainPlaylist == null)
                return;

            _playlistTimer.Interval = TimeSpan.FromMilliseconds(100);
            _playlistTimer.Tick += playlistTimer_Tick;
            _mainPlaylist.OnEvent += MainPlaylist_OnEvent;
            FormatsControl.SetControlledObject(_mainPlaylist);
        }

        /// <summary>
        /// Starts playback and position polling. Requires a playlist set through
        /// SetControlledObject.
        /// </summary>
        public void Start()
        {
            _mainPlaylist.FilePlayStart();
            _playlistTimer.Start();
        }

        /// <summary>
        /// Shows an item's in/out points and makes it the target of the in/out buttons. If reading
        /// the points throws, both boxes show zero.
        /// </summary>
        public void UpdateInOutDuration(IMItem currItem)
        {
            try
            {
                ParameterGrid.Tag = currItem;
                double fileInput, fileOutput, fileDuration;
                currItem.FileInOutGet(out fileInput, out fileOutput, out fileDuration);
                TextBoxInPoint.Text = MHelpers.PosToString(fileInput);
                if (fileOutput == 0f) fileOutput = fileDuration;
                TextBoxOutPoint.Text = MHelpers.PosToString(fileOutput);
            }
            catch (Exception)
            {
                TextBoxInPoint.Text = MHelpers.PosToString(0);
                TextBoxOutPoint.Text = MHelpers.PosToString(0);
            }
        }

        /// <summary>
        /// A null IsChecked counts as shuffle off.
        /// </summary>
        private void ButtonRandomizer_Click(object sender, RoutedEventArgs e)
        {
            _isShuffle = ButtonRandomizer.IsChecked ?? false;
        }

        /// <summary>
        /// Copies the playback position into the UI. ValueChanged is detached so moving the slider
        /// to the current position does not seek back there.
        /// </summary>
        private void playlistTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                PositionSlider.ValueChanged -= Slider_ValueChanged;
                double clipPos = 0f, itemPos;
                if (CurrentItem != null)
                {
                    CurrentItem.FilePosGet(out clipPos);
                }
                int nPlistPos, nNextIndex, nCount;
                double playlistPos, mPlayListDuration;
                _mainPlaylist.PlaylistGetCount(out nCount, out mPlayListDuration);
                // Only the playlist position from this call is used, for the second label.
                _mainPlaylist.PlaylistPosGet(out nPlistPos, out nNextIndex, out itemPos, out playlistPos);

                // The slider shows the position relative to the in point, while PositionLabel
                // below shows the absolute file position rounded to whole seconds.
                PositionSlider.Value = clipPos - _pointIn;

                PositionLabel.Content = MHelpers.PosToString(Math.Round(clipPos))
                                        + " / " + MHelpers.PosToString(Math.Round(_currentDuration));

                PositionPlaylist.Content = MHelpers.PosToString(Math.Round(playlistPos))
                                           + " / " + MHelpers.PosToString(Math.Round(mPlayListDuration));

                PositionSlider.ValueChanged += Slider_ValueChanged;

            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Any slider value change from user input seeks to that position.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            MakeSeeking(e.NewValue);
        }

        /// <summary>
        /// Converts a slider value back to a file position: with in point 5 s, slider 12 gives
        /// FilePosSet(17). The timer is disabled during the seek so a tick cannot overwrite the
        /// slider, and it is enabled afterwards even if the seek fails or the timer was stopped
        /// before.
        /// </summary>
        private void MakeSeeking(double newValue)
        {
            try
            {
                _playlistTimer.IsEnabled = false;
                if (CurrentItem != null) CurrentItem.FilePosSet(newValue + _pointIn, 0);
            }
            catch (Exception)
            {
            }
            _playlistTimer.IsEnabled = true;
        }

        private void Slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
        }

        /// <summary>
        /// Seeks to the value where the thumb was released.
        /// </summary>
        private void Slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            MakeSeeking(((Slider)sender).Value);
        }


        /// <summary>
        /// Moves by one LargeChange per wheel event in the wheel's direction. WPF clamps Value to
        /// the slider range, and the change seeks through ValueChanged.
        /// </summary>
        private void PositionSlider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            PositionSlider.Value = PositionSlider.Value + PositionSlider.LargeChange * Math.Sign(e.Delta);
        }

        /// <summary>
        /// Maps the mouse to a thumbnail slot: with width 400 and X 130, 130/400 = 0.325, × 10 =
        /// 3.25, rounded to slot 3. The fraction is clamped to 0..1, so the index stays within
        /// 0..10.
        /// </summary>
        private void PositionSlider_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mouse = e.GetPosition(PositionSlider);
            int currInterval = (int)Math.Round(Math.Max(0, Math.Min(1, mouse.X / PositionSlider.ActualWidth)) * 10);
            _bSource = popupImages[currInterval];
            // A missing slot is fetched on demand into _bSource only, not stored back in
            // popupImages.
            if (_bSource == null) FillPopup(currInterval);
            PopupRectangle.Fill = _bSource != null ? new ImageBrush(_bSource) : (Brush)Brushes.Black;
            // Centres the popup horizontally on the cursor and places it one popup height above
            // the slider.
            FloatPopup.HorizontalOffset = mouse.X - FloatPopup.Width / 2;
            FloatPopup.VerticalOffset = -FloatPopup.Height;
            FloatPopup.IsOpen = true;
        }

        private void PositionSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            FloatPopup.IsOpen = false;
        }

        private void PositionSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each time the pointer enters the slider, the whole thumbnail cache is rebuilt.
            Popuper();
        }

        /// <summary>
        /// Fetches one thumbnail the same way Popuper does, but spaces positions by
        /// _currentDuration. The result goes to _bSource and is null on failure.
        /// </summary>
        private void FillPopup(int currInterval)
        {
            MFrame mFrame = null;

            try
            {
                if (CurrentItem != null) CurrentItem.FileFrameGet(_pointIn + _currentDuration/10f*currInterval, 0, out mFrame);
            }
            catch (Exception)
            {
                try
                {
                    _mainPlaylist.ObjectFrameGet(out mFrame, "");
                }
                catch
                {
                    mFrame = null;
                }
            }

            if (mFrame != null)
            {
                int length;
                long pArray;
                mFrame.FrameVideoGetBytes(out length, out pArray);
                M_AV_PROPS mAvProps;
                mFrame.FrameAVPropsGet(out mAvProps);
                Int32 stride = mAvProps.vidProps.nRowBytes;
                IntPtr p = new IntPtr(pArray);
                try
                {
                    _bSource = BitmapSource.Create(mAvProps.vidProps.nWidth, Math.Abs(mAvProps.vidProps.nHeight),
                                                                              72, 72, PixelFormats.Bgr32, null, p, length, stride);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                _bSource = null;
            }


            if (_bSource != null)
                _bSource.Freeze();
            if (mFrame != null)
            {
                if (Marshal.IsComObject(mFrame)) Marshal.ReleaseComObject(mFrame);
            }
        }


        /// <summary>
        /// Reads both boxes and writes them to the edited item. An out point at or before the in
        /// point, other than 0, is reset to 0 (to the end): in 30 and out 20 becomes in 30 and out
        /// 0. It then raises UpdateDurationsEvent and refreshes the boxes.
        /// </summary>
        private void ButtonInPoint_Click(object sender, RoutedEventArgs e)
        {
            MItem item = ParameterGrid.Tag as MItem;
            if (item != null)
            {
                double inPoint = MHelpers.ParsePos(TextBoxInPoint.Text);
                double outPoint = MHelpers.ParsePos(TextBoxOutPoint.Text);
                if ((outPoint <= inPoint) && (outPoint > 0))
                        outPoint = 0;
                item.FileInOutSet(inPoint, outPoint);               
                RaiseEvent(new PlaybackEventArgs(UpdateDurationsEvent, sender));
                UpdateInOutDuration(item);
            }

            // If the edited item is playing, _pointIn and the slider range are refreshed without
            // triggering a seek.
            if ((item != null) && item.Equals(CurrentItem))
            {
                double fileOut = 0f;
                if (CurrentItem != null) CurrentItem.FileInOutGet(out _pointIn, out fileOut, out _currentDuration);
                PositionSlider.ValueChanged -= Slider_ValueChanged;
                fileOut = fileOut >_pointIn ? fileOut :_currentDuration;
                PositionSlider.Maximum = fileOut - _pointIn;
                PositionSlider.SmallChange = 1d;
                PositionSlider.LargeChange = Math.Max(10f, (fileOut - _pointIn) / 10f);
                PositionSlider.ValueChanged += Slider_ValueChanged;
            }
        }

        /// <summary>
        /// Same logic as ButtonInPoint_Click. Both buttons write both points.
        /// </summary>
        private void ButtonOutPoint_Click(object sender, RoutedEventArgs e)
        {
            MItem item = ParameterGrid.Tag as MItem;
            if (item != null)
            {
                double inPoint = MHelpers.ParsePos(TextBoxInPoint.Text);
                double outPoint = MHelpers.ParsePos(TextBoxOutPoint.Text);
                if ((outPoint <= inPoint) && (outPoint>0))
                    outPoint = 0;
                item.FileInOutSet(inPoint, outPoint);
                RaiseEvent(new PlaybackEventArgs(UpdateDurationsEvent, sender));
                UpdateInOutDuration(item);
            }

            if ((item != null) && item.Equals(CurrentItem))
            {
                double fileOut = 0f;
                if (CurrentItem != null) CurrentItem.FileInOutGet(out _pointIn, out fileOut, out _currentDuration);
                PositionSlider.ValueChanged -= Slider_ValueChanged;
                fileOut = fileOut > _pointIn ? fileOut : _currentDuration;
                PositionSlider.Maximum = fileOut - _pointIn;
                PositionSlider.SmallChange = 1d;
                PositionSlider.LargeChange = Math.Max(10f, (fileOut - _pointIn) / 10f);
                PositionSlider.ValueChanged += Slider_ValueChanged;
            }
        }

        /// <summary>
        /// Resets the rate to 1, which ends any fast or slow mode, before starting playback and
        /// polling.
        /// </summary>
        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            _mainPlaylist.FileRateSet(1D);
            _mainPlaylist.FilePlayStart();
            _playlistTimer.Start();
        }

        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            // Pauses playback. The timer keeps polling.
            _mainPlaylist.FilePlayPause(0);
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Stops and moves the playlist to item 0 at position 0. Failures of the repositioning call
        /// are ignored.
        /// </summary>
        public void Stop()
        {
            _mainPlaylist.FilePlayStop(0);
            try
            {
                _mainPlaylist.PlaylistPosSet(0, 0, 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts playback if it is not running, then plays forward at double speed.
        /// </summary>
        private void ButtonFwd_Click(object sender, RoutedEventArgs e)
        {
            eMState pState=new eMState();
            _mainPlaylist.ObjectStateGet(out pState);
            if (pState != eMState.eMS_Running)
            {
                _mainPlaylist.FilePlayStart();
                _playlistTimer.Start();
            }

            _mainPlaylist.FileRateSet(2d);
        }

        /// <summary>
        /// Starts playback if it is not running, then plays in reverse at double speed.
        /// </summary>
        private void ButtonRwd_Click(object sender, RoutedEventArgs e)
        {
            eMState pState = new eMState();
            _mainPlaylist.ObjectStateGet(out pState);
            if (pState != eMState.eMS_Running)
            {
                _mainPlaylist.FilePlayStart();
                _playlistTimer.Start();
            }

            _mainPlaylist.FileRateSet(-2d);
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoNext(1);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Moves by step items and wraps at either end: with 5 items, 4+1 goes to 0 and 0-1 goes to
        /// 4. In shuffle mode the index is replaced by Random.Next(nCount), which may repeat the
        /// current item.
        /// </summary>
        public void GoNext(int step)
        {
             int currentIndex;
            int nextIndex;
            double itemPos;
            double playlistPos;
            
            _mainPlaylist.PlaylistPosGet(out currentIndex, out nextIndex,out itemPos, out playlistPos);
            int nCount;

            double mPlayListDuration;
            _mainPlaylist.PlaylistGetCount(out nCount, out mPlayListDuration);
            int newItem = currentIndex + step;

            if (currentIndex + step >= nCount)
            {
                newItem = 0;
            }

            if (currentIndex + step < 0)
            {
                newItem = nCount - 1;
            }

            if (_isShuffle)
            {
                // A new Random is created on every call.
                var rand = new Random();
                 newItem = rand.Next(nCount);
            }
            _mainPlaylist.PlaylistPosSet(newItem, 0, 0);
        }

        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoNext(-1);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Pauses if running and resets the rate to 1 before the final FilePlayPause call.
        /// </summary>
        private void ButtonFrameFwd_Click(object sender, RoutedEventArgs e)
        {
            eMState pState = new eMState();
            _mainPlaylist.ObjectStateGet(out pState);
            if (pState == eMState.eMS_Running)
                _mainPlaylist.FilePlayPause(0);
            _mainPlaylist.FileRateSet(1);
            _mainPlaylist.FilePlayPause(0);
        }

        /// <summary>
        /// Switches to reverse rate -1 if needed, blocks the UI thread for 200 ms, then pauses.
        /// </summary>
        private void ButtonFrameBack_Click(object sender, RoutedEventArgs e)
        {
            eMState pState = new eMState();
            _mainPlaylist.ObjectStateGet(out pState);
            if (pState == eMState.eMS_Running)
                _mainPlaylist.FilePlayPause(0);
            double speed;
            _mainPlaylist.FileRateGet(out speed);
            if(speed!=-1f)
            _mainPlaylist.FileRateSet(-1);
            System.Threading.Thread.Sleep(200);
            _mainPlaylist.FilePlayPause(0);
        }

        /// <summary>
        /// With an empty playlist the toggle is unchecked and nothing is written. Otherwise the
        /// current item's "loop" property is set to "true" or "false", the same property the switch
        /// handler reads back.
        /// </summary>
        private void ButtonRepeat_Click(object sender, RoutedEventArgs e)
        {
            int nCount;
            double mPlayListDuration;
            _mainPlaylist.PlaylistGetCount(out nCount, out mPlayListDuration);
            if (nCount < 1)
            {
                ButtonRepeat.IsChecked = false;
                return;
            }

            MItem mItem;
            double nDu;
            string bsLocation;
            _mainPlaylist.PlaylistGetByIndex(-1, out nDu, out bsLocation, out mItem);
            ((IMProps) mItem).PropsSet("loop", (ButtonRepeat.IsChecked ?? false) ? "true" : "false");
        }

        private void FormatsControl_UpdateFormat_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Starts playback if it is not running, then plays forward at half speed.
        /// </summary>
        private void SlowFWDPlayback(object sender, RoutedEventArgs e)
        {
            eMState pState = new eMState();
            _mainPlaylist.ObjectStateGet(out pState);
            if (pState != eMState.eMS_Running)
            {
                _mainPlaylist.FilePlayStart();
                _playlistTimer.Start();
            }

            _mainPlaylist.FileRateSet(0.5);
        }


        /// <summary>
        /// Starts playback if it is not running, then plays in reverse at half speed.
        /// </summary>
        private void SlowBackPlayback(object sender, RoutedEventArgs e)
        {
            eMState pState = new eMState();
            _mainPlaylist.ObjectStateGet(out pState);
            if (pState != eMState.eMS_Running)
            {
                _mainPlaylist.FilePlayStart();
                _playlistTimer.Start();
            }

            _mainPlaylist.FileRateSet(-0.5);
        }

        /// <summary>
        /// Matches the timeline width to the slider and builds its background once. The handler
        /// removes itself so later Loaded events do not rebuild it.
        /// </summary>
        private void PlaylisTimeline_Loaded(object sender, RoutedEventArgs e)
        {
            PlaylisTimeline.Width = PositionSlider.ActualWidth;
            PlaylisTimeline.FillTimelineBack();
            PlaylisTimeline.Loaded -= PlaylisTimeline_Loaded;
        }

        /// <summary>
        /// Keeps the timeline width in step with the slider when it is resized, then adds blocks.
        /// </summary>
        private void PositionSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PlaylisTimeline.Width = PositionSlider.ActualWidth;
            PlaylisTimeline.AddNewBlocks();
        }

        /// <summary>
        /// Pressing Enter in the out box applies both points, as the out button does.
        /// </summary>
        private void TextBoxOutPoint_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ButtonOutPoint_Click(null, null);
            }
        }

        /// <summary>
        /// Pressing Enter in the in box applies both points, as the in button does.
        /// </summary>
        private void TextBoxInPoint_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ButtonInPoint_Click(null, null);
            }
        }

        /// <summary>
        /// Only with the left Ctrl key held, the wheel scales the timeline by +1 or -1 per event.
        /// </summary>
        private void PlaylisTimeline_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                PlaylisTimeline.ScaleTimeline(Math.Sign(e.Delta));
            }


        }
    }
}
