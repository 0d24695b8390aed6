// Stands in for the Extended WPF Toolkit's numeric up-down controls (not served): a text box holding a number between Minimum and Maximum (no bound where null); the Up and Down keys step it by one, and typed text becomes the value on Enter, Up, Down or when the box loses focus.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// This stub is a plain TextBox; the Extended WPF Toolkit's up-down controls are templated
    /// controls with spinner buttons around their text box.
    /// </summary>
    public abstract class NumericUpDown<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(NumericUpDown<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceToBounds));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T?), typeof(NumericUpDown<T>), new PropertyMetadata(OnBoundChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T?), typeof(NumericUpDown<T>), new PropertyMetadata(OnBoundChanged));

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

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Enter || e.Key == Key.Up || e.Key == Key.Down)
            {
                TakeText();
            }
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                double value = Value.HasValue ? Convert.ToDouble(Value.Value) : 0;
                // The step here is always 1. The toolkit's controls take it from their Increment
                // property, whose default is 1.
                Value = (T)Convert.ChangeType(value + (e.Key == Key.Up ? 1 : -1), typeof(T));
                e.Handled = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            TakeText();
        }

        /// <summary>
        /// Empty text clears the value; text that is no number of the type is replaced by the value.
        /// </summary>
        private void TakeText()
        {
            T? value = Value;
            try
            {
                value = String.IsNullOrWhiteSpace(Text) ? (T?)null : (T)Convert.ChangeType(Text, typeof(T), CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            Value = value;
            ShowValue();
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Convert.ToString(Value.Value, CultureInfo.CurrentCulture) : String.Empty;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown<T>)d).ShowValue();
        }

        private static void OnBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static object CoerceToBounds(DependencyObject d, object baseValue)
        {
            var upDown = (NumericUpDown<T>)d;
            var value = (T?)baseValue;
            if (value.HasValue && upDown.Minimum.HasValue && value.Value.CompareTo(upDown.Minimum.Value) < 0)
            {
                return upDown.Minimum;
            }
            if (value.HasValue && upDown.Maximum.HasValue && value.Value.CompareTo(upDown.Maximum.Value) > 0)
            {
                return upDown.Maximum;
            }
            return value;
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
    }
}
