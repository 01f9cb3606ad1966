// Stand-in for Xceed.Wpf.Toolkit (Extended WPF Toolkit): the up/down editors BrinoVio uses.
// Each is a text box with up and down buttons that keeps Value within Minimum..Maximum
// and raises ValueChanged when Value changes.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        LongDate,
        LongTime,
        ShortDate,
        ShortTime
    }

    public abstract class UpDownBase<T> : UserControl where T : struct, IComparable<T>
    {
        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged,
                (d, v) => ((UpDownBase<T>)d).Clamp((T?)v)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnLimitChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        protected UpDownBase()
        {
            var up = new RepeatButton { Content = "▲", FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "▼", FontSize = 6, Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (s, e) => Step(1);
            down.Click += (s, e) => Step(-1);
            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;
            textBox.LostFocus += (s, e) => Commit();
            textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) Commit();
                else if (e.Key == Key.Up) Step(1);
                else if (e.Key == Key.Down) Step(-1);
            };
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected abstract T Add(T value, int steps);

        protected abstract bool TryParse(string text, out T value);

        protected abstract string FormatValue(T value);

        protected void ShowValue()
        {
            textBox.Text = Value.HasValue ? FormatValue(Value.Value) : "";
        }

        private T? Clamp(T? value)
        {
            if (!value.HasValue) return value;
            if (Minimum.HasValue && value.Value.CompareTo(Minimum.Value) < 0) return Minimum;
            if (Maximum.HasValue && value.Value.CompareTo(Maximum.Value) > 0) return Maximum;
            return value;
        }

        private void Step(int steps)
        {
            Value = Add(Value ?? Minimum ?? default(T), steps);
        }

        private void Commit()
        {
            T parsed;
            if (textBox.Text.Trim() == "") Value = null;
            else if (TryParse(textBox.Text, out parsed)) Value = parsed;
            ShowValue();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UpDownBase<T>)d;
            control.ShowValue();
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }

    public abstract class NumericUpDown<T> : UpDownBase<T> where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T?), typeof(NumericUpDown<T>), new PropertyMetadata(null));

        public T? Increment
        {
            get { return (T?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected override string FormatValue(T value)
        {
            return value.ToString(null, CultureInfo.CurrentCulture);
        }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
        protected override double Add(double value, int steps)
        {
            return value + steps * (Increment ?? 1);
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DecimalUpDown : NumericUpDown<decimal>
    {
        protected override decimal Add(decimal value, int steps)
        {
            return value + steps * (Increment ?? 1);
        }

        protected override bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        protected override int Add(int value, int steps)
        {
            return value + steps * (Increment ?? 1);
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    /// <summary>Edits a date and time; up and down step it by one second.</summary>
    public class DateTimeUpDown : UpDownBase<DateTime>
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(DateTimeFormat), typeof(DateTimeUpDown),
            new PropertyMetadata(DateTimeFormat.FullDateTime, (d, e) => ((DateTimeUpDown)d).ShowValue()));

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        protected override DateTime Add(DateTime value, int steps)
        {
            return value.AddSeconds(steps);
        }

        protected override bool TryParse(string text, out DateTime value)
        {
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
        }

        protected override string FormatValue(DateTime value)
        {
            switch (Format)
            {
                case DateTimeFormat.LongDate: return value.ToLongDateString();
                case DateTimeFormat.LongTime: return value.ToLongTimeString();
                case DateTimeFormat.ShortDate: return value.ToShortDateString();
                case DateTimeFormat.ShortTime: return value.ToShortTimeString();
                default: return value.ToString(CultureInfo.CurrentCulture);
            }
        }
    }

    /// <summary>Edits a time of day; up and down step it by one minute.</summary>
    public class TimePicker : UpDownBase<DateTime>
    {
        protected override DateTime Add(DateTime value, int steps)
        {
            return value.AddMinutes(steps);
        }

        protected override bool TryParse(string text, out DateTime value)
        {
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
        }

        protected override string FormatValue(DateTime value)
        {
            return value.ToLongTimeString();
        }
    }
}
