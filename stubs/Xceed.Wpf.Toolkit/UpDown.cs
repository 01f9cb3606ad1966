// Stand-in for Xceed.Wpf.Toolkit (Extended WPF Toolkit): the up/down editors BrinoVio uses.
// Each is a text box with up and down buttons that keeps Value at or above Minimum
// and raises ValueChanged when Value changes once it is initialized (not for the values its XAML sets).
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
    /// <summary>How a DateTimeUpDown shows its value; BrinoVio uses only LongTime.</summary>
    public enum DateTimeFormat
    {
        LongTime
    }

    public abstract class UpDownBase<T> : UserControl where T : struct, IComparable<T>
    {
        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged,
                (d, v) => ((UpDownBase<T>)d).Clamp((T?)v)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnMinimumChanged));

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
            if (control.IsInitialized) control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }

    /// <summary>A number editor; up and down step it by one.</summary>
    public abstract class NumericUpDown<T> : UpDownBase<T> where T : struct, IComparable<T>, IFormattable, IConvertible
    {
        protected override T Add(T value, int steps)
        {
            // Steps by a fixed one on each click or key, because this stub has no Increment
            // property; Xceed's numeric up/down controls take the step size from Increment.
            return (T)Convert.ChangeType(value.ToDecimal(CultureInfo.CurrentCulture) + steps, typeof(T), CultureInfo.CurrentCulture);
        }

        protected override bool TryParse(string text, out T value)
        {
            decimal number;
            bool parsed = decimal.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
            value = parsed ? (T)Convert.ChangeType(number, typeof(T), CultureInfo.CurrentCulture) : default(T);
            return parsed;
        }

        protected override string FormatValue(T value)
        {
            return value.ToString(null, CultureInfo.CurrentCulture);
        }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
    }

    public class DecimalUpDown : NumericUpDown<decimal>
    {
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
    }

    /// <summary>Edits a time of day, shown as a long time; up and down step it by one minute.</summary>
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

    /// <summary>A date and time editor with a Format; the only format used, LongTime, is how TimePicker shows its value.</summary>
    public class DateTimeUpDown : TimePicker
    {
        /// <summary>
        /// Format is stored but never read, so this stub always shows the long time that TimePicker
        /// formats, whereas Xceed's DateTimeUpDown formats its text according to Format.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(DateTimeFormat), typeof(DateTimeUpDown), new PropertyMetadata(DateTimeFormat.LongTime));

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }
    }
}
