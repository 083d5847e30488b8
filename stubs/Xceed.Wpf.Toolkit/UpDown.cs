// Stand-in for Xceed's WPF toolkit (not served by any registry here): DoubleUpDown and IntegerUpDown
// with only the members MetroLibraryControls uses, under the toolkit's XAML namespace. Each is a text
// box whose Value follows the typed text; the Up and Down keys step it by Increment within
// Minimum..Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The toolkit's controls also carry spinner buttons and step on the mouse wheel; this stub is
    /// a plain TextBox with neither, so only the Up and Down keys step the value.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDownBase<T>)d).ShowValue()));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(UpDownBase<T>),
            new PropertyMetadata(null, (d, e) => ((UpDownBase<T>)d).ShowValue()));

        private bool _typing, _showing;

        public T? Value { get { return (T?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public T Minimum { get { return (T)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public T Maximum { get { return (T)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public T Increment { get { return (T)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }
        public string FormatString { get { return (string)GetValue(FormatStringProperty); } set { SetValue(FormatStringProperty, value); } }

        protected abstract bool TryParse(string text, out T value);
        protected abstract T Add(T value, T step, int sign);

        private T Clamp(T value)
        {
            if (value.CompareTo(Minimum) < 0) return Minimum;
            if (value.CompareTo(Maximum) > 0) return Maximum;
            return value;
        }

        private void ShowValue()
        {
            if (_typing) return;
            _showing = true;
            Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : "";
            _showing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            T value;
            if (_showing || !TryParse(Text, out value)) return;
            _typing = true;
            Value = Clamp(value);
            _typing = false;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key != Key.Up && e.Key != Key.Down) return;
            Value = Clamp(Add(Value ?? Minimum, Increment, e.Key == Key.Up ? 1 : -1));
            e.Handled = true;
        }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        public DoubleUpDown()
        {
            Minimum = double.MinValue;
            Maximum = double.MaxValue;
            Increment = 1;
        }

        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        protected override double Add(double value, double step, int sign)
        {
            return value + sign * step;
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        public IntegerUpDown()
        {
            Minimum = int.MinValue;
            Maximum = int.MaxValue;
            Increment = 1;
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }

        protected override int Add(int value, int step, int sign)
        {
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)value + sign * step));
        }
    }
}
