/*
 * Converts whole numbers to values one hundred times smaller for display, and back again on input:
 * 250 is shown as 2.5, and typing 2.5 gives 250.
 */
using System;
using System.Windows.Data;

namespace Draviza.Piro.Presentation.Views
{
    public class MicroToTenthMillimeterConverter : IValueConverter
    {
        #region IValueConverter Members

        const double Factor = 100.0;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // A null source is shown as the number 0, while ConvertBack returns the string "0"
                // for null.
                return 0;
            }

            int intValue = 0;
            bool successful = Int32.TryParse(value.ToString(), out intValue);

            if (successful)
            {
                double d = intValue;
                return d / Factor; // 0.1 mm
            }

            // Text that does not parse as an integer is passed through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "0";
            }

            double doubleValue;

            if (Double.TryParse(value.ToString(), out doubleValue))
            {
                // The cast truncates toward zero, so 2.567 becomes 256, not 257.
                return (int)(doubleValue * Factor); // um
            }

            return value;
        }

        #endregion
    }
}
