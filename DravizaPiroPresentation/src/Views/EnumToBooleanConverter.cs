using System;
using System.Globalization;
using System.Windows.Data;

namespace Draviza.Piro.Presentation.Views
{
    /// <summary>
    /// Checks a radio button while the bound enum has the value its parameter names; checking it
    /// sets that value.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
