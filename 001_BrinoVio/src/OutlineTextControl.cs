/*
 * Draws Text as a geometry that is filled white and stroked with a black pen 1.5 wide.
 * TextGeometry builds that geometry lazily and caches it. The Text property's change callback
 * clears the cache. AffectsMeasure and AffectsRender make WPF measure and render again, so
 * MeasureOverride and OnRender rebuild the geometry from the new text.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace BrinoVio
{
    /// <summary>
    /// Text drawn white with a black outline, readable over any video (the preview timecode).
    /// </summary>
    public class OutlineTextControl : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(OutlineTextControl),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((OutlineTextControl)d)._textGeometry = null));

        private static readonly Typeface TextTypeface = new Typeface(new FontFamily("Consolas"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
        private const double TextSize = 18;
        private static readonly Pen OutlinePen = new Pen(Brushes.Black, 1.5);

        private Geometry _textGeometry;

        static OutlineTextControl()
        {
            // The pen is static and shared by every instance, so it is frozen.
            OutlinePen.Freeze();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private Geometry TextGeometry
        {
            get
            {
                if (_textGeometry == null)
                {
                    var formatted = new FormattedText(Text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        TextTypeface, TextSize, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    // Shifting the origin by the pen thickness keeps the stroke on the left and
                    // top edges from being clipped.
                    _textGeometry = formatted.BuildGeometry(new Point(OutlinePen.Thickness, OutlinePen.Thickness));
                }
                return _textGeometry;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Rect bounds = TextGeometry.Bounds;
            // Empty text gives empty bounds, so the control measures as 0 by 0.
            if (bounds.IsEmpty)
                return new Size(0, 0);
            // Adds the thickness again for the right and bottom stroke. For example, bounds with
            // Right 100 and Bottom 20 give a size of 101.5 by 21.5.
            return new Size(bounds.Right + OutlinePen.Thickness, bounds.Bottom + OutlinePen.Thickness);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawGeometry(Brushes.White, OutlinePen, TextGeometry);
        }
    }
}
