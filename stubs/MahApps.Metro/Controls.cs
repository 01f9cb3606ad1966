// Stand-in for MahApps.Metro (the Metro-styled WPF window and controls library).
// Only the members BrinoVio uses, as plain WPF controls: a window that shows its
// window commands in a bar above its content, a busy ring, and a two-thumb range slider.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>A window whose WindowCommands and RightWindowCommands stand in a bar above its content.</summary>
    public class MetroWindow : Window
    {
        public WindowCommands WindowCommands { get; set; }

        public WindowCommands RightWindowCommands { get; set; }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // MahApps draws the window commands in the title bar of its own window template. This
            // stub instead wraps the content in a docked bar, and does so only once, at
            // initialization. Commands assigned or content replaced afterwards therefore do not
            // appear in the bar.
            if (WindowCommands == null && RightWindowCommands == null) return;
            var content = Content as UIElement;
            Content = null;
            var bar = new DockPanel { LastChildFill = false };
            if (WindowCommands != null) { DockPanel.SetDock(WindowCommands, Dock.Left); bar.Children.Add(WindowCommands); }
            if (RightWindowCommands != null) { DockPanel.SetDock(RightWindowCommands, Dock.Right); bar.Children.Add(RightWindowCommands); }
            var root = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            root.Children.Add(bar);
            if (content != null) root.Children.Add(content);
            Content = root;
        }
    }

    /// <summary>A row of controls for a window's title bar.</summary>
    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)));
            ItemsPanel.VisualTree.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        }
    }

    /// <summary>A busy indicator: an indeterminate progress bar while IsActive.</summary>
    public class ProgressRing : ProgressBar
    {
        /// <summary>
        /// MahApps shows an animated ring and hides it while IsActive is false. Here IsActive only
        /// switches the bar between indeterminate and determinate, so an inactive stub ring stays
        /// visible as a bar at its Value.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing),
            new PropertyMetadata(true, (d, e) => ((ProgressRing)d).IsIndeterminate = (bool)e.NewValue));

        public ProgressRing()
        {
            IsIndeterminate = true;
            MinHeight = 8;
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }

    /// <summary>A change of a RangeSlider value; its handlers read the new values from the slider.</summary>
    public class RangeParameterChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The MahApps arguments also carry the old and new values; these carry only the routed
        /// event.
        /// </summary>
        public RangeParameterChangedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }

    public delegate void RangeParameterChangedEventHandler(object sender, RangeParameterChangedEventArgs e);

    /// <summary>A slider with a lower and an upper thumb and a central thumb that moves both. Each value is kept within
    /// the range and on its side of the other, and comes back to the value set once they allow it; the change events
    /// are raised once the slider is initialized (not for the values its XAML sets).</summary>
    public class RangeSlider : UserControl
    {
        private const double ThumbWidth = 9;
        private readonly Canvas canvas = new Canvas { Height = 18, ClipToBounds = true };
        private readonly Thumb lowerThumb = new Thumb { Width = ThumbWidth, Height = 18 };
        private readonly Thumb upperThumb = new Thumb { Width = ThumbWidth, Height = 18 };
        private readonly Thumb centralThumb = new Thumb { Height = 10, Opacity = 0.6 };

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(RangeSlider), new PropertyMetadata(0.0, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(RangeSlider), new PropertyMetadata(100.0, OnRangeChanged));

        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(
            "LowerValue", typeof(double), typeof(RangeSlider),
            new PropertyMetadata(0.0, OnLowerValueChanged, (d, v) => ((RangeSlider)d).Clamp((double)v, true)));

        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register(
            "UpperValue", typeof(double), typeof(RangeSlider),
            new PropertyMetadata(100.0, OnUpperValueChanged, (d, v) => ((RangeSlider)d).Clamp((double)v, false)));

        public static readonly RoutedEvent LowerValueChangedEvent = EventManager.RegisterRoutedEvent(
            "LowerValueChanged", RoutingStrategy.Bubble, typeof(RangeParameterChangedEventHandler), typeof(RangeSlider));

        public static readonly RoutedEvent UpperValueChangedEvent = EventManager.RegisterRoutedEvent(
            "UpperValueChanged", RoutingStrategy.Bubble, typeof(RangeParameterChangedEventHandler), typeof(RangeSlider));

        public RangeSlider()
        {
            canvas.Children.Add(centralThumb);
            canvas.Children.Add(lowerThumb);
            canvas.Children.Add(upperThumb);
            Content = canvas;
            lowerThumb.DragDelta += (s, e) => LowerValue += ToValue(e.HorizontalChange);
            upperThumb.DragDelta += (s, e) => UpperValue += ToValue(e.HorizontalChange);
            centralThumb.DragStarted += (s, e) => CentralThumbDragStarted?.Invoke(this, e);
            centralThumb.DragCompleted += (s, e) => CentralThumbDragCompleted?.Invoke(this, e);
            centralThumb.DragDelta += (s, e) =>
            {
                double delta = ToValue(e.HorizontalChange);
                delta = System.Math.Max(Minimum - LowerValue, System.Math.Min(Maximum - UpperValue, delta));
                UpperValue += delta;
                LowerValue += delta;
                CentralThumbDragDelta?.Invoke(this, e);
            };
            SizeChanged += (s, e) => Arrange();
        }

        public event RangeParameterChangedEventHandler LowerValueChanged
        {
            add { AddHandler(LowerValueChangedEvent, value); }
            remove { RemoveHandler(LowerValueChangedEvent, value); }
        }

        public event RangeParameterChangedEventHandler UpperValueChanged
        {
            add { AddHandler(UpperValueChangedEvent, value); }
            remove { RemoveHandler(UpperValueChangedEvent, value); }
        }

        public event DragStartedEventHandler CentralThumbDragStarted;

        public event DragDeltaEventHandler CentralThumbDragDelta;

        public event DragCompletedEventHandler CentralThumbDragCompleted;

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        private double Track
        {
            get { return System.Math.Max(1, ActualWidth - 2 * ThumbWidth); }
        }

        private double ToValue(double pixels)
        {
            return pixels * (Maximum - Minimum) / Track;
        }

        private double Clamp(double value, bool lower)
        {
            double min = lower ? Minimum : System.Math.Max(Minimum, LowerValue);
            double max = lower ? System.Math.Min(Maximum, UpperValue) : Maximum;
            return System.Math.Max(min, System.Math.Min(max, value));
        }

        private void Arrange()
        {
            double range = Maximum - Minimum;
            double lower = range > 0 ? (LowerValue - Minimum) / range * Track : 0;
            double upper = range > 0 ? (UpperValue - Minimum) / range * Track : 0;
            Canvas.SetLeft(lowerThumb, lower);
            Canvas.SetLeft(upperThumb, upper + ThumbWidth);
            Canvas.SetLeft(centralThumb, lower + ThumbWidth);
            Canvas.SetTop(centralThumb, 4);
            centralThumb.Width = System.Math.Max(0, upper - lower);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (RangeSlider)d;
            slider.CoerceValue(LowerValueProperty);
            slider.CoerceValue(UpperValueProperty);
            slider.Arrange();
        }

        private static void OnLowerValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (RangeSlider)d;
            slider.CoerceValue(UpperValueProperty);
            slider.Arrange();
            if (slider.IsInitialized) slider.RaiseEvent(new RangeParameterChangedEventArgs(LowerValueChangedEvent));
        }

        private static void OnUpperValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (RangeSlider)d;
            slider.CoerceValue(LowerValueProperty);
            slider.Arrange();
            if (slider.IsInitialized) slider.RaiseEvent(new RangeParameterChangedEventArgs(UpperValueChangedEvent));
        }
    }
}
