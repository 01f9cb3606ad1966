/*
 * Previews a media file in a window and lets the user pick in and out points on a range slider,
 * play, pause, step, grab a still frame and send playback to a chosen output renderer.
 * SetControlledObjectCapture runs InitObject on a worker thread; InitObject opens the file in an
 * MFileClass, attaches an MPreviewClass that draws into PreviewPanel, seeds the range slider on
 * the UI thread, then starts the WpfPreview loop on its own thread. That loop pulls frames to
 * refresh the timecode text, while a one-second DispatcherTimer moves the position thumb. Both
 * rely on the shared pixel scale (bar pixels per second of media). Window_Closing stops the loop
 * through the IsThread/realClose handshake before closing the renderer, preview and file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using BrinoVio.Properties;
using MPLATFORMLib;
using MessageBox = System.Windows.MessageBox;

namespace BrinoVio
{
    public partial class CapturedFileEditor : MetroWindow
    {

        #region Fields and properties
        /// <summary>
        /// The frame source the preview loop reads; InitObject points it at the same object as
        /// editedFile.
        /// </summary>
        private IMSource previewSource;

        private BackgroundWorker thread;

        /// <summary>
        /// Passed by ref to SourceFrameGetEx on every read and reset to 0 whenever a read throws.
        /// </summary>
        private long previewCookie = 0;

        /// <summary>
        /// Loop flag for WpfPreview: set true by InitObject before the thread starts, cleared by
        /// Window_Closing to ask the loop to end.
        /// </summary>
        private bool IsThread;

        private BitmapSource bmp;

        /// <summary>
        /// Set by WpfPreview once its loop has ended; Window_Closing clears it and then pumps the
        /// dispatcher until it becomes true again.
        /// </summary>
        private bool realClose;

        private int garbageCounter;

      
        /// <summary>
        /// Shows the video in PreviewPanel and receives every volume change made by the audio
        /// handlers.
        /// </summary>
        MPreviewClass filePreview;
        /// <summary>
        /// Thread running WpfPreview; Window_Closing waits until it exists and is alive before
        /// stopping it.
        /// </summary>
        private Thread previewThread;

        public  bool isSubPlaylist = false;

        /// <summary>
        /// Set whenever the in or out point changes through the slider or the text boxes.
        /// </summary>
        private bool _isChanged;

        private double shifting;

        /// <summary>
        /// True from the start of a central-thumb drag until the first real movement; if still true
        /// when the drag completes, the gesture is handled as a click that seeks to the pointer.
        /// </summary>
        private bool trueSeek;

        /// <summary>
        /// While true, in/out range changes do not move the playhead or the position thumb, because
        /// the central drag handler positions them itself.
        /// </summary>
        private bool CentralDrag;

        /// <summary>
        /// Pixel offset of the position thumb from the lower value's position, taken when a central
        /// drag starts and never below 0.
        /// </summary>
        private double CentralDragLeft;

        /// <summary>
        /// True between a left press on the position thumb and its release; enables seeking while
        /// the thumb moves.
        /// </summary>
        private bool isDragged;

        /// <summary>
        /// Thumb left position at press time, compared on release to tell a drag from a plain
        /// click.
        /// </summary>
        private double startDragPos;

        /// <summary>
        /// Created in InitObject with a one-second interval; runs only between PlayClick and
        /// PauseClick.
        /// </summary>
        private DispatcherTimer playbackTimer;

        /// <summary>
        /// Optional output renderer fed from editedFile; started and stopped by SetPreviewDevice.
        /// </summary>
        private MRendererClass renderer;
        #endregion


        #region Display preview

        /// <summary>
        /// Runs on previewThread until IsThread turns false. Each frame returned by
        /// SourceFrameGetEx has its timecode formatted and pushed to the UI thread, then the COM
        /// frame is released. A null frame skips straight to the next read, and any exception
        /// resets the cookie and keeps looping. When the loop ends it sets realClose for
        /// Window_Closing.
        /// </summary>
        private void WpfPreview()
        {
            MFrame frame = null;
            while (IsThread)
            {
               
                try
                {
                    try
                    {
                        previewSource.SourceFrameGetEx(ref previewCookie, -1, ref frame, 0);
                        if (frame != null)
                        {
                            M_TIME time = new M_TIME();
                            frame.FrameTimeGet(out time);

                            // Invoke blocks this thread until the UI thread has applied the text,
                            // so Window_Closing must keep the dispatcher running while it waits
                            // for this loop to end.
                            filePreviewElement.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                            {
                                // Each field is padded to two digits, e.g. 1 h 2 min 3 s frame 4
                                // gives "01:02:03:04".
                                Timecode.Text = time.tcFrame.nHours.ToString("D2") + ":" + time.tcFrame.nMinutes.ToString("D2") + ":" +
                                        time.tcFrame.nSeconds.ToString("D2") + ":" + time.tcFrame.nFrames.ToString("D2");
                            }
                                ));
                        }
                        else
                        {
                            continue;
                        }
                        // Releasing here drops the frame's COM reference at once instead of
                        // leaving it for finalization.
                        Marshal.ReleaseComObject(frame);
                    }
                    catch (Exception e)
                    {
                        // A failed read restarts with cookie 0 on the next pass.
                        previewCookie = 0;
                        continue;
                    }

                }
                catch (Exception e)
                {
                    previewCookie = 0;
                }
            }

            // Tells Window_Closing that the loop has exited.
            realClose = true;
        }
        #endregion



        /// <summary>
        /// BackgroundWorker handler that runs the same preview loop as previewThread.
        /// </summary>
        private void thread_DoWork(object sender, DoWorkEventArgs e)
        {
            WpfPreview();
        }
        
        

        public CapturedFileEditor()
        {

            InitializeComponent();

        }


        /// <summary>
        /// Attaches AirspacePopup to this window and opens it; Window_Closing closes it again.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.AirspacePopup.ParentWindow = Window.GetWindow(this);
            AirspacePopup.IsOpen = true;

        }

        /// <summary>
        /// Shutdown order: wait for the preview thread, stop the timer, end the preview loop, then
        /// close renderer, preview and file, each close guarded so one failure does not skip the
        /// rest.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Each empty Background-priority Invoke lets queued UI work run, including
            // InitObject's own Invoke, until the preview thread has been created and started.
            while (previewThread == null || !previewThread.IsAlive)
            {
                base.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            // The timer already exists here, since InitObject creates it on the UI thread before
            // starting previewThread.
            playbackTimer.IsEnabled = false;
            if (previewThread.IsAlive)
            {
                // realClose is cleared before IsThread so the flag seen below can only come from
                // this loop ending; the dispatcher is pumped rather than slept so the preview
                // thread's blocking Invoke can still complete.
                realClose = false;
                IsThread = false;
                while (!realClose)
                {

                    base.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                }
            }
            try
            {
                // Errors closing the renderer are ignored so the preview and file are still
                // closed.
                renderer.ObjectClose();
            }
            catch (Exception exc)
            {

            }

            // The preview is closed before the file it displays.
            if (filePreview != null)
                filePreview.ObjectClose();
            try
            {
                editedFile.FilePlayStop(0);
            }
            catch
            {
         
            }

            try
            {
                editedFile.ObjectClose();
            }
            catch
            {

            }


            AirspacePopup.IsOpen = false;


        }

        /// <summary>
        /// Keeps the position thumb at its saved offset from the lower value while the central
        /// thumb drags the whole range, clamping to the upper value's position if it would pass the
        /// bar width, then seeks to that pixel position in seconds. Example: pixel 2, LowerValue
        /// 10, CentralDragLeft 30 gives left 50 and a seek to 25 s. Clearing trueSeek marks the
        /// gesture as a real drag.
        /// </summary>
        private void InOutRange_CentralThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e.HorizontalChange!=0)
            {
                if (InOutRange.LowerValue*pixel+CentralDragLeft>InOutRange.ActualWidth)
                    Canvas.SetLeft(thumbPoint, InOutRange.UpperValue*pixel);
                else
                    Canvas.SetLeft(thumbPoint, InOutRange.LowerValue * pixel + CentralDragLeft);

                  editedFile.FilePosSet(Canvas.GetLeft(thumbPoint) / pixel, 0);
                  trueSeek = false;
            }
        }

        /// <summary>
        /// With no movement, seeks to the pointer as a fraction of the bar width less 19 px: width
        /// 419, pointer 200, duration 60 gives 30 s, and the thumb goes to pixel*30-5.
        /// </summary>
        private void InOutRange_CentralThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (trueSeek)
            {
                double pointer = Mouse.GetPosition(InOutRange).X;
                var newPos = (pointer / (InOutRange.ActualWidth-19))*duration;
                Canvas.SetLeft(thumbPoint, pixel*newPos-5);
                editedFile.FilePosSet(newPos, 0);
            }
            CentralDrag = false;
            trueSeek = false;
        }

        private void InOutRange_CentralThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            trueSeek = true;
            CentralDrag = true;
            // Records how far the thumb sits inside the range so the drag handler can keep that
            // distance.
            CentralDragLeft = Canvas.GetLeft(thumbPoint) - InOutRange.LowerValue * pixel;
            if (CentralDragLeft < 0) CentralDragLeft = 0;
        }

    

        /// <summary>
        /// Left double-click sets the in point, right double-click the out point, at the clicked
        /// time; each is clamped so it cannot cross the other end of the range.
        /// </summary>
        private void InOutRange_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            double pointer = e.GetPosition(InOutRange).X;
            var newPos = (pointer / (InOutRange.ActualWidth - 19)) * duration;
            if (e.ChangedButton == MouseButton.Left)
            {
                if (newPos > InOutRange.UpperValue)
                {
                    newPos = InOutRange.UpperValue;
                }
                InOutRange.LowerValue = newPos;
            }
            if (MouseButton.Right == e.ChangedButton)
            {
                if (newPos < InOutRange.LowerValue)
                {
                    newPos = InOutRange.LowerValue;
                }
                InOutRange.UpperValue = newPos;
            }
        }

        /// <summary>
        /// Only moves the thumb; seeking happens in ThumbPoint_OnMouseMove and on button release.
        /// </summary>
        private void thumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            double left = Canvas.GetLeft(thumbPoint);
            Canvas.SetLeft(thumbPoint, left + e.HorizontalChange);
        }

        private void thumbPoint_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragged = true;
            startDragPos = Canvas.GetLeft(thumbPoint);
        }

       

        /// <summary>
        /// Seeks only if the thumb actually moved since the press, converting pixels back to
        /// seconds through pixel.
        /// </summary>
        private void thumbPoint_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            double left = Canvas.GetLeft(thumbPoint);
            if (isDragged && left != startDragPos)
            {
                
                double pos = left/pixel;
         
                editedFile.FilePosSet(pos,0);
            }
            isDragged = false;
        }

        /// <summary>
        /// Pixels per second along the bar, (ActualWidth - 18) / duration; set in InitObject and,
        /// when IsPWR is true, on every timer tick.
        /// </summary>
        double pixel = 0;
        /// <summary>
        /// Media duration in seconds, filled by FileInOutGet.
        /// </summary>
        double duration = 0;
        
        /// <summary>
        /// Reads the play position and places the thumb at pos*pixel. When IsPWR is true it first
        /// re-reads the duration and recomputes the scale, e.g. width 418 and 100 s give 4 px/s.
        /// </summary>
        private void playbackTimer_Tick(object sender, EventArgs e)
        {
            double pos;
            editedFile.FilePosGet(out pos);
            if (IsPWR)
            {
                double inPnt, outPnt;
                editedFile.FileInOutGet(out inPnt, out outPnt, out duration);
                InOutRange.Maximum = duration;
                double fileDuration = InOutRange.Maximum;
                double barWidth = InOutRange.ActualWidth - 18;
                pixel = barWidth / fileDuration;
            }
            Canvas.SetLeft(thumbPoint, pos * pixel);

        }

        /// <summary>
        /// Pulls the position back inside the in/out range before starting at normal rate, then
        /// starts the timer that moves the thumb.
        /// </summary>
        private void PlayClick(object sender, RoutedEventArgs e)
        {
            double pos;
            editedFile.FilePosGet(out pos);
            if (pos > InOutRange.UpperValue)
            {
                editedFile.FilePosSet(InOutRange.UpperValue,0);
            }
            if (pos < InOutRange.LowerValue)
            {
                editedFile.FilePosSet(InOutRange.LowerValue,0);
            }
            editedFile.FileRateSet(1.0);
            editedFile.FilePlayStart();
            playbackTimer.Start();
        }

        /// <summary>
        /// Runs one tick by hand after pausing so the thumb shows the paused position before the
        /// timer stops.
        /// </summary>
        private void PauseClick(object sender, RoutedEventArgs e)
        {
        
            editedFile.FilePlayPause(0);
            playbackTimer_Tick(null,null);
            playbackTimer.Stop();
        }



        #region Audio
        /// <summary>
        /// One standard wheel notch (Delta 120) changes the volume by 10 through integer division.
        /// Volume maps to dB as 20*log10(value/100), e.g. 50 gives about -6 dB; 0 stays at -90.
        /// Unchecking mute and calling its handler reapplies the level and restores the bar's
        /// opacity.
        /// </summary>
        private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            VolumeBar.Value += e.Delta / 12;
            double vol = VolumeBar.Value / 100.0;
            double dB = -90;
            try
            {
                if (vol > 0)
                    dB = 20 * Math.Log10(vol);
            }
            catch (Exception exc)
            {

            }
             filePreview.PreviewAudioVolumeSet("", -1, dB);
            MuteUnmuteButton.IsChecked = false;
            MuteUnmuteButton_Click(null, null);
        }


        bool _mouseCaptured;
        /// <summary>
        /// Sets volume from the click's X as a fraction of the bar width, capped at 1: width 200, X
        /// 150 gives 0.75, 75% of Maximum and about -2.5 dB. Starts the drag tracked by
        /// _mouseCaptured.
        /// </summary>
        private void VolumeBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _mouseCaptured = true;
            double volume = e.GetPosition(VolumeBar).X;
            double vol = Math.Min(volume / VolumeBar.ActualWidth, 1);
            VolumeBar.Value = vol * VolumeBar.Maximum;
            double dB = -90;
            try
            {
                if (vol > 0)
                    dB = 20 * Math.Log10(vol);
            }
            catch
            {

            }
            filePreview.PreviewAudioVolumeSet("", -1, dB);
            MuteUnmuteButton.IsChecked = false;
            MuteUnmuteButton_Click(null,null);
        }

      

        private void VolumeBar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseCaptured = false;
        }

        /// <summary>
        /// Follows the pointer only while the left button is down and the drag began on the bar.
        /// </summary>
        private void VolumeBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && _mouseCaptured)
            {
                double volume = e.GetPosition(VolumeBar).X;
                double vol = Math.Min(volume / VolumeBar.ActualWidth, 1);
                VolumeBar.Value = vol * VolumeBar.Maximum;
                double dB = -90;
                try
                {
                    if (vol > 0)
                        dB = 20 * Math.Log10(vol);
                }
                catch
                {

                }
                filePreview.PreviewAudioVolumeSet("", -1, dB);
            }
        }

        /// <summary>
        /// Unchecked applies the bar's level in dB (-90 for 0); checked sends -90 dB and dims the
        /// bar.
        /// </summary>
        private void MuteUnmuteButton_Click(object sender, RoutedEventArgs e)
        {
            double dB;
            if (MuteUnmuteButton.IsChecked == false)
            {
                dB = -90;
                try
                {
                    if (VolumeBar.Value > 0)
                        dB = 20 * Math.Log10(VolumeBar.Value / 100.0);
                }
                catch (Exception exc)
                {

                }
                filePreview.PreviewAudioVolumeSet("", -1, dB);
                VolumeBar.Opacity = 1;
            }
            else
            {
                filePreview.PreviewAudioVolumeSet("", -1, -90);
                VolumeBar.Opacity = 0.5;
            }
        }

        #endregion

      

        /// <summary>
        /// Copies both range ends into setInPoint/setOutPoint, seeks to the new in point and moves
        /// the thumb there unless a central drag is steering them, and shows the in point as text.
        /// </summary>
        private void InOutRange_LowerValueChanged(object sender, RangeParameterChangedEventArgs e)
        {
              setInPoint = InOutRange.LowerValue;
            setOutPoint = InOutRange.UpperValue;
            _isChanged = true;
               
            if (!CentralDrag)
            {
                editedFile.FilePosSet(setInPoint, 0);
                double left = pixel * InOutRange.LowerValue;
                Canvas.SetLeft(thumbPoint,  left);
            }

            InPointMaskedTextBox.Text = MHelpers.PosToString(setInPoint);
        }

        /// <summary>
        /// Parses "h:m:s" into seconds, accepting a comma as decimal mark: "01:02:03,5" gives
        /// 3723.5. Anything without exactly three fields gives 0.
        /// </summary>
        private double StrToDouble(string strTC)
        {
            string str = strTC;
            if (strTC.Contains(","))
            {
                str = strTC.Replace(",", ".");
            }
            string[] split = str.Split(':');
            if (split.Length == 3)
            {
                double hour = Convert.ToDouble(split[0], CultureInfo.InvariantCulture);
                double minute = Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                double second = Convert.ToDouble(split[2], CultureInfo.InvariantCulture);

                return (hour * 3600) + (minute * 60) + second;

            }

            return 0;
        }

        private void InOutRange_UpperValueChanged(object sender,
            RangeParameterChangedEventArgs e)
        {
            setInPoint = InOutRange.LowerValue;
            setOutPoint = InOutRange.UpperValue;
            _isChanged = true;
            if (!CentralDrag)
            {
                editedFile.FilePosSet(setOutPoint, 0);
                double left = pixel * InOutRange.UpperValue;
                // The thumb is placed 5 px right of the upper value's position.
                Canvas.SetLeft(thumbPoint, left + 5);
            }
            OutPoinMaskedTextBox.Text = MHelpers.PosToString(setOutPoint);
        }

        int _previousPosition;

        /// <summary>
        /// Applies both text boxes to the slider: in is lowered to out if larger, out is capped at
        /// the duration. Both change handlers are detached during the assignment, so the file is
        /// not seeked and the text boxes are not rewritten; the upper value is set first.
        /// </summary>
        private void SetInButtonClick(object sender, RoutedEventArgs e)
        {
            double inValue = MHelpers.ParsePos(InPointMaskedTextBox.Text);
            double outValue = MHelpers.ParsePos(OutPoinMaskedTextBox.Text);
            _isChanged = true;
            double curIn, curOut, curDur;
            editedFile.FileInOutGet(out curIn, out curOut, out curDur);

            if (inValue > outValue)
            {
                inValue = outValue;
            }
            if (outValue>duration)
            {
                outValue = duration;
            }
            InOutRange.UpperValueChanged -= InOutRange_UpperValueChanged;
            InOutRange.UpperValue = outValue;
            InOutRange.UpperValueChanged += InOutRange_UpperValueChanged;

            InOutRange.LowerValueChanged -= InOutRange_LowerValueChanged;
            InOutRange.LowerValue = inValue;
            InOutRange.LowerValueChanged += InOutRange_LowerValueChanged;

        }

        private double setInPoint;

        private double setOutPoint;

        /// <summary>
        /// Same steps as SetInButtonClick, reading both boxes and updating both range ends.
        /// </summary>
        private void SetOutButtonClick(object sender, RoutedEventArgs e)
        {
            double inValue = MHelpers.ParsePos(InPointMaskedTextBox.Text);
            double outValue = MHelpers.ParsePos(OutPoinMaskedTextBox.Text);

            _isChanged = true;

            double curIn, curOut, curDur;
            editedFile.FileInOutGet(out curIn, out curOut, out curDur);


            if (inValue > outValue)
            {
                inValue = outValue;
            }
            if (outValue > duration)
            {
                outValue = duration;
            }
            InOutRange.UpperValueChanged -= InOutRange_UpperValueChanged;
            InOutRange.UpperValue = outValue;
            InOutRange.UpperValueChanged += InOutRange_UpperValueChanged;

            InOutRange.LowerValueChanged -= InOutRange_LowerValueChanged;
            InOutRange.LowerValue = inValue;
            InOutRange.LowerValueChanged += InOutRange_LowerValueChanged;

        }



        string setAspectRatio;
        string setScaling;
        string setInterlacing;
        string setMirror;
        string setCrop;

    


        MFileClass editedFile;

        /// <summary>
        /// Sets a reverse rate before the pause call; FrameForwardClick does the same with rate 1.
        /// </summary>
        private void FrameBackClick(object sender, RoutedEventArgs e)
        {
            editedFile.FileRateSet(-1);
            editedFile.FilePlayPause(0);
        }

        private void FrameForwardClick(object sender, RoutedEventArgs e)
        {
            editedFile.FileRateSet(1);
            editedFile.FilePlayPause(0);
        }

        /// <summary>
        /// Copies the current play position into the out box and applies both boxes through
        /// SetOutButtonClick.
        /// </summary>
        private void UseOutClick(object sender, RoutedEventArgs e)
        {
            double pos;
            editedFile.FilePosGet(out pos);
            OutPoinMaskedTextBox.Text = MHelpers.PosToString(pos);
            SetOutButtonClick(null, null);
        }

        private void UseInClick(object sender, RoutedEventArgs e)
        {
            double pos;
            editedFile.FilePosGet(out pos);
            InPointMaskedTextBox.Text = MHelpers.PosToString(pos);
            SetInButtonClick(null, null);
        }

        /// <summary>
        /// Grabs the current frame, offers PNG, JPEG, BMP or TIFF, and saves it; any error is shown
        /// in a message, and the COM frame is released in finally whether the file was saved,
        /// cancelled or failed.
        /// </summary>
        private void FrameCatch(object sender, RoutedEventArgs e)
        {
            MFrame frame;
            editedFile.ObjectFrameGet(out frame, "");
            var saveDlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = Properties.Resources.FrameGrabTitle,
                Filter =
                    "PNG files (*.png)|*.png|JPEG files|*.jpg;*.jpeg|BMP files|*.bmp|TIFF files|*.tiff"
            };

            try
            {
                if (saveDlg.ShowDialog() == true)
                {
                    frame.FrameVideoSaveToFile(saveDlg.FileName);
                }
            }
            catch (Exception exc)
            {
                CustomMessage.Display(exc.Message, Window.GetWindow(this));
            }
            finally
            {
                if (Marshal.IsComObject(frame)) Marshal.ReleaseComObject(frame);
            }
        }



        #region Hot keys
        
        /// <summary>
        /// Toggles playback from the file's reported state: running pauses, any other state plays.
        /// </summary>
        private void PlayPause(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            eMState state= eMState.eMS_Paused;
            editedFile.ObjectStateGet(out state);
            if (state == eMState.eMS_Running)
            {
                PauseClick(null, null);
            }
            else
            {
                PlayClick(null, null);
            }
        }

        /// <summary>
        /// Seeks to the in point and moves the thumb to match; GotoOutPoint does the same for the
        /// out point.
        /// </summary>
        private void GoToInPoint(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            double inPoint = InOutRange.LowerValue;
            editedFile.FilePosSet(inPoint,0);
            Canvas.SetLeft(thumbPoint,inPoint*pixel);
        }

        private void GotoOutPoint(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            double outPoint = InOutRange.UpperValue;
            editedFile.FilePosSet(outPoint, 0);
            Canvas.SetLeft(thumbPoint, outPoint * pixel);
        }

        #endregion
        public bool isCapturedFile=false;

        /// <summary>
        /// Returns at once; InitObject runs on a named thread so opening the file does not block
        /// the caller.
        /// </summary>
        public void SetControlledObjectCapture(string pathToFile)
        {
            Thread initer = new Thread(() =>
                                       {
                                           InitObject(pathToFile);

                                       });
            initer.Name = "InitObject";
            initer.Start();



        }


        List<string> outputList;
        private bool isCentralDragging;
        public bool IsPWR=false;
        /// <summary>
        /// Runs on the worker thread. Builds the file, renderer and preview objects, starts the
        /// preview on the file, opens and plays it to read in, out and duration, then seeds the UI
        /// on the dispatcher. Afterwards it pauses, enables looping, fills the output list and
        /// starts the preview loop.
        /// </summary>
        private void InitObject(string pathToFile)
        {
            isCapturedFile = true;
            editedFile = new MFileClass();

            renderer = new MRendererClass();
           
            double inPnt, outPnt;
           
            filePreview = new MPreviewClass();
            previewSource = editedFile;
      
            filePreview.PreviewEnable("",1,1);
           
            filePreview.ObjectStart(editedFile);
            editedFile.FileNameSet(pathToFile,"");
            editedFile.FilePlayStart();
            editedFile.FileInOutGet(out inPnt, out outPnt, out duration);
            base.Dispatcher.Invoke(new Action(() =>
              {
                  // The preview draws into PreviewPanel through its window handle.
                  filePreview.PreviewWindowSet("", PreviewPanel.Handle.ToInt32());
                  playbackTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 1) };
                  playbackTimer.Tick += new EventHandler(playbackTimer_Tick);
                  Title = Properties.Resources.Preview + " " + pathToFile;
                  // The change handlers are detached while seeding, so the initial values neither
                  // seek the file nor rewrite the text boxes.
                  InOutRange.UpperValueChanged -= InOutRange_UpperValueChanged;
        
                  InOutRange.LowerValueChanged -= InOutRange_LowerValueChanged;
                  InOutRange.LowerValue = inPnt;
                  InOutRange.Maximum = duration;
                  // An out point of 0 is treated as the end of the file.
                  if (outPnt == 0)
                  {
                      outPnt = duration;
                  }
                  InOutRange.UpperValue = outPnt;
                  setInPoint = inPnt;
                  setOutPoint = outPnt;
                  InOutRange.UpperValueChanged += InOutRange_UpperValueChanged;

                  InOutRange.LowerValueChanged += InOutRange_LowerValueChanged;

                  InPointMaskedTextBox.Text = MHelpers.PosToString(setInPoint);

                  OutPoinMaskedTextBox.Text = MHelpers.PosToString(setOutPoint);
                

                  // Initial scale, e.g. width 418 and 200 s give 2 px per second.
                  double fileDuration = InOutRange.Maximum;
                  double barWidth = InOutRange.ActualWidth - 18;
                  pixel = barWidth / fileDuration;
            
                  double left = pixel * InOutRange.LowerValue;
                  Canvas.SetLeft(thumbPoint, left);
              }));
            editedFile.FilePlayPause(0);
            editedFile.PropsSet("loop", "true");
            FillOutputBox();
            // Must be true before the thread starts, or WpfPreview would exit at once.
            IsThread = true;
      
            
            
         
           
            previewThread = new Thread(WpfPreview);


            previewThread.Name = "FilePreviewThread";
            previewThread.Start();
        }

        /// <summary>
        /// Binds the renderer list and selects the default renderer, calling SetPreviewDevice once
        /// directly with the selection handler detached so it does not also run from the index
        /// change; if the lookup throws, the first entry is selected.
        /// </summary>
        private void FillOutputBox()
        {
            OutputBox.SelectionChanged -= SetPreviewDevice;
            base.Dispatcher.Invoke(new Action(() =>
                {
                   
                    OutputBox.ItemsSource = MainWindow.OutpuRenderersList;
              
                    try
                    {
                         OutputBox.SelectedIndex = MainWindow.OutpuRenderersList.IndexOf(MainWindow.MainSettings.DefaultRenderer);
                                 SetPreviewDevice(null, null);

                    }
                    catch (Exception)
                    {
                        OutputBox.SelectedIndex = 0;
                    }
                    
                }));
            OutputBox.SelectionChanged += SetPreviewDevice;
        }

        /// <summary>
        /// While the thumb is dragged, each mouse move seeks the file to the thumb's position in
        /// seconds.
        /// </summary>
        private void ThumbPoint_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragged)
            {
                double left = Canvas.GetLeft(thumbPoint);
                double pos = left / pixel;
                editedFile.FilePosSet(pos, 0);
            }
        }

        /// <summary>
        /// A single click seeks to the clicked time with the same formula as a completed
        /// central-thumb click.
        /// </summary>
        private void InOutRange_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isCentralDragging = true;
            if (e.ClickCount==1)
            {
                double pointer = e.GetPosition(InOutRange).X;
                var newPos = (pointer / (InOutRange.ActualWidth - 19)) * duration;
                Canvas.SetLeft(thumbPoint, pixel * newPos - 5);
                editedFile.FilePosSet(newPos, 0);
            }

        }

        private void InOutRange_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isCentralDragging = false;
        }

        /// <summary>
        /// Return in the in box applies both boxes; the out box handler below does the same.
        /// </summary>
        private void InPointMaskedTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key==Key.Return)
            {

                SetInButtonClick(null,null);
            }
        }

        private void OutPoinMaskedTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key==Key.Return)
            {
                SetOutButtonClick(null,null);
            }
        }

        /// <summary>
        /// Closes a running renderer and waits 500 ms, then starts it on the selected device when
        /// the index is above 0; index 0 leaves it stopped. If starting fails, an error is shown
        /// and the selection goes back to 0.
        /// </summary>
        private void SetPreviewDevice(object sender, SelectionChangedEventArgs e)
        {
            var state = eMState.eMS_Paused;
            renderer.ObjectStateGet(out state);
            if (state == eMState.eMS_Running)
            {
                renderer.ObjectClose();
                Thread.Sleep(500);
            }
            if (OutputBox.SelectedIndex > 0)
            {
                renderer.DeviceSet("renderer", (string)OutputBox.SelectedValue, "");
                try
                {
                    renderer.ObjectStart(editedFile);
                }
                catch (Exception exc)
                {
                    CustomMessage.Display(Properties.Resources.DeviceStartError, Window.GetWindow(this));
                    OutputBox.SelectedIndex = 0;
                }
            }
        }
    }
}
