/*
 * Shows one playlist MItem as a block whose width is play time × 60 / seconds per block, with
 * thumbnails of its in and out frames. FillControl reads the in point, out point and duration,
 * sizes the block, then grabs both frames on separate background threads that set the images
 * through the dispatcher. SetVisibility hides thumbnails that do not fit. A click seeks the item
 * in proportion to the click position, and UpdateWidth resizes the block after a scale change.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for TimelineItem.xaml
    /// </summary>
    public partial class TimelineItem
    {
        /// <summary>
        /// Set by FillControl; UpdateWidth does nothing until it is set.
        /// </summary>
        private MItem _tLineItem;
        /// <summary>
        /// After FillControl this holds the item's play time, not the file duration.
        /// </summary>
        private double _duration;
        private double _inPoint;
        private double _outPoint;

        public TimelineItem()
        {
            InitializeComponent();
        }

        private void GetFrameFromItem(double pos, Image source)
        {
            MFrame mFrame = null;
            int frameBuferLength;
            long frameBuferOffset;
            M_AV_PROPS avProps;
            int stride;

             try
            {
                _tLineItem.FileFrameGet(pos, 0, out mFrame);
                mFrame.FrameVideoGetBytes(out frameBuferLength, out frameBuferOffset);
                mFrame.FrameAVPropsGet(out avProps);
                stride = avProps.vidProps.nRowBytes;

                IntPtr ptr = new IntPtr(frameBuferOffset);
                // nHeight can be negative, so its absolute value is used as the row count; the
                // buffer is read as 32-bit BGRA with the frame's row stride.
                var frameBitmap = BitmapSource.Create(avProps.vidProps.nWidth, Math.Abs(avProps.vidProps.nHeight), 72, 72, PixelFormats.Bgra32, null, ptr, frameBuferLength, stride);
                var transform = new ScaleTransform();
                // Scales down to a 56×30 thumbnail; for example, a 1920×1080 frame gives factors
                // of about 0.029 and 0.028.
                transform.ScaleX = 56.0/avProps.vidProps.nWidth;
                transform.ScaleY = 30.0/Math.Abs(avProps.vidProps.nHeight);
                var bmp = new TransformedBitmap(frameBitmap, transform);
                // Freezing lets the UI thread use a bitmap built on this worker thread.
                bmp.Freeze();

                source.Dispatcher.Invoke(new Action(() =>
                {
                    source.Source = bmp;
                }));
                bmp = null;
                Marshal.ReleaseComObject(mFrame);
            }
             catch (Exception)
            {
                // On failure the frame is still released if it was obtained, and the image keeps
                // its previous content.
                if (mFrame != null && Marshal.IsComObject(mFrame)) Marshal.ReleaseComObject(mFrame);
            }
        }

        public void FillControl(MItem item, double scaling)
        {
            _tLineItem = item;
            try
            {
                item.FileInOutGet(out _inPoint, out _outPoint, out _duration);
                // When the out point is not after the in point, the duration is used as the out
                // point.
                _outPoint = _outPoint > _inPoint ? _outPoint : _duration;
                // Width uses play time: 120 s at 60 s per block gives 120 px.
                item.ItemPlayTimeGet(out _duration);
                Width = (_duration * 60) / scaling;
            }
            catch (Exception)
            {
                // On error the block keeps its size and no thumbnails are requested.
                return;
            }

                Thread tStart = new Thread(() => GetFrameFromItem(_inPoint, StartImage)){ Name = "GetInPointFrame", Priority = ThreadPriority.BelowNormal };    
            tStart.Start();
            Thread tEnd = new Thread(() => GetFrameFromItem(_outPoint, EndImage)){ Name = "GetOutPointFrame", Priority = ThreadPriority.BelowNormal };   
            tEnd.Start();
            SetVisibility();
        }

        private void SetVisibility()
        {
            // Below 70 px neither thumbnail shows, from 70 to 140 px only the start shows, and
            // from 140 px both show.
            if (Width < 70)
            {
                StartImage.Visibility = Visibility.Collapsed;
                EndImage.Visibility = Visibility.Collapsed;
            }
            else if(Width >= 70 && Width < 140)
            {
                StartImage.Visibility = Visibility.Visible;
                EndImage.Visibility = Visibility.Collapsed;
            }
            else if (Width >= 140)
            {
                StartImage.Visibility = Visibility.Visible;
                EndImage.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the click's fraction of the width onto play time after the in point. With in
            // point 10, duration 120 and width 240, a click at x = 60 seeks to 40 s.
            _tLineItem.FilePosSet(_inPoint + (_duration * e.GetPosition(this).X) / Width, 0);
        }

        public void UpdateWidth(double scaling)
        {
            if (_tLineItem != null)
            {
                _tLineItem.ItemPlayTimeGet(out _duration);
                Width = (_duration * 60) / scaling;
                SetVisibility();
            }
        }

        public double GetScaling(MItem tagItem, double timelineWidth, long interval)
        {
            double scaling = 1;
            try
            {
                tagItem.FileInOutGet(out _inPoint, out _outPoint, out _duration);
                _outPoint = _outPoint > _inPoint ? _outPoint : _duration;
                // Overwrites the in, out and duration fields. A 300 s file with interval 60 gives
                // 5, and any error returns 1.
                scaling = _duration/interval;
            }
            catch (Exception) { }
            return scaling;
        }

    }
}
