/*
 * Draws one level meter per audio channel as a custom-rendered element. UpdateMeters converts each
 * channel's linear level and peak from a frame's loudness data to dB and stores them. It asks for
 * a new layout only when the channel count or compact mode changes, and it always asks for a
 * redraw. MeasureOverride takes the width from the channel count, bar size and optional scale.
 * OnRender paints a black background, the dB scale on the left, one coloured bar per channel with
 * an optional peak line, and channel numbers below the bars.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Vertical level bars, one per audio channel, from the loudness a frame carries (amplitudes 0..1, shown in dB from -60 to 0).
    /// </summary>
    public class AudioMeter : FrameworkElement
    {
        private const double MinDb = -60;
        private const double ScaleWidth = 22;
        private const double LabelHeight = 14;
        /// <summary>
        /// These dB values are labelled on the scale, each placed at its height by LevelToY.
        /// </summary>
        private static readonly double[] ScaleMarks = { 0, -6, -12, -20, -30, -40, -60 };

        private float[] _levels = new float[0];
        private float[] _peaks = new float[0];
        private bool _showPeaks;
        private bool _isCompact;
        private bool _labelsEnabled = true;

        public AudioMeter()
        {
            MinHeight = 40;
        }

        /// <summary>
        /// Shows the levels of a frame's output audio.
        /// </summary>
        /// <param name="props">The frame's properties (channel count and loudness).</param>
        /// <param name="showPeaks">Also mark each channel's peak.</param>
        /// <param name="isCompact">Thin bars, for small views.</param>
        public void UpdateMeters(M_AV_PROPS props, bool showPeaks, bool isCompact = false)
        {
            M_AUDIO_LOUDNESS loudness = props.ancData.audOutput;
            // Before the first frame the props are empty (no level arrays): no bars.
            int channels = loudness.arrVUMeter == null ? 0 : loudness.nValidChannels > 0 ? loudness.nValidChannels : props.audProps.nChannels;

            // The arrays are reallocated only when the channel count changes; the width changes
            // with it, so layout is measured again.
            if (_levels.Length != channels)
            {
                _levels = new float[channels];
                _peaks = new float[channels];
                InvalidateMeasure();
            }
            for (int i = 0; i < channels; i++)
            {
                _levels[i] = ToDb(loudness.arrVUMeter[i]);
                _peaks[i] = ToDb(loudness.arrVUPeaks[i]);
            }

            if (_isCompact != isCompact)
            {
                _isCompact = isCompact;
                InvalidateMeasure();
            }
            _showPeaks = showPeaks;
            InvalidateVisual();
        }

        /// <summary>
        /// Hides the dB scale and channel numbers.
        /// </summary>
        public void DisableLabels()
        {
            _labelsEnabled = false;
            InvalidateMeasure();
            InvalidateVisual();
        }

        private double BarWidth => _isCompact ? 3 : 6;

        private double BarGap => _isCompact ? 1 : 2;

        protected override Size MeasureOverride(Size availableSize)
        {
            // Example: two normal channels give 2 × (6 + 2) + 2 = 18, plus 22 for the scale, so
            // 40.
            double width = _levels.Length * (BarWidth + BarGap) + BarGap;
            if (_labelsEnabled)
                width += ScaleWidth;
            return new Size(width, MinHeight);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double left = _labelsEnabled ? ScaleWidth : 0;
            // With labels on, a 14-unit strip below the bars holds the channel numbers.
            double barsHeight = ActualHeight - (_labelsEnabled ? LabelHeight : 0);
            if (barsHeight <= 0)
                return;

            drawingContext.DrawRectangle(Brushes.Black, null, new Rect(left, 0, Math.Max(0, ActualWidth - left), barsHeight));

            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            if (_labelsEnabled)
            {
                foreach (double mark in ScaleMarks)
                {
                    double y = LevelToY(mark, barsHeight);
                    var text = Label(mark.ToString(CultureInfo.InvariantCulture), pixelsPerDip);
                    // Each label is right-aligned against the scale edge and centred on its mark,
                    // then clamped so the 0 and -60 labels stay inside the bar area.
                    drawingContext.DrawText(text, new Point(ScaleWidth - 2 - text.Width, Math.Min(Math.Max(0, y - text.Height / 2), barsHeight - text.Height)));
                }
            }

            for (int i = 0; i < _levels.Length; i++)
            {
                // Example: with normal bars and labels, channel 0 starts at 22 + 2 = 24 and
                // channel 1 at 24 + 8 = 32.
                double x = left + BarGap + i * (BarWidth + BarGap);
                double top = LevelToY(_levels[i], barsHeight);
                drawingContext.DrawRectangle(LevelBrush(_levels[i]), null, new Rect(x, top, BarWidth, barsHeight - top));

                if (_showPeaks)
                {
                    double peakY = LevelToY(_peaks[i], barsHeight);
                    // A -60 dB peak would fall at the very bottom edge, so the line is lifted by
                    // one unit to stay visible inside the bar area.
                    drawingContext.DrawRectangle(Brushes.White, null, new Rect(x, Math.Min(peakY, barsHeight - 1), BarWidth, 1));
                }

                if (_labelsEnabled)
                {
                    var text = Label((i + 1).ToString(CultureInfo.InvariantCulture), pixelsPerDip);
                    drawingContext.DrawText(text, new Point(x + BarWidth / 2 - text.Width / 2, barsHeight));
                }
            }
        }

        private static float ToDb(float amplitude)
        {
            // A zero or negative amplitude maps to the -60 dB floor instead of negative infinity;
            // for example 0.5 gives about -6.02 dB and 1.0 gives 0.
            return amplitude > 0 ? (float)(20 * Math.Log10(amplitude)) : (float)MinDb;
        }

        private static double LevelToY(double db, double height)
        {
            if (db < MinDb)
                db = MinDb;
            if (db > 0)
                db = 0;
            // The scale is linear in dB, with 0 at the top and -60 at the bottom. Example: -20 dB
            // with height 120 gives y = 120 × -20 / -60 = 40.
            return height * db / MinDb;
        }

        private static Brush LevelBrush(double db)
        {
            // Each bar takes a single colour from its level: above -6 dB red, above -20 dB yellow,
            // otherwise green.
            if (db > -6)
                return Brushes.Red;
            if (db > -20)
                return Brushes.Yellow;
            return Brushes.LimeGreen;
        }

        private static FormattedText Label(string text, double pixelsPerDip)
        {
            return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 9, Brushes.Gray, pixelsPerDip);
        }
    }
}
