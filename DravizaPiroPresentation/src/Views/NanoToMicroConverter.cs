namespace Draviza.Piro.Presentation.Views
{
    using System;
    using System.Windows.Data;

    using System.Globalization;

    /// <summary>
    /// Nano To Micro Meters Converter.
    /// </summary>
    public class NanoToMicroConverter : IValueConverter
    {
        /// <summary>
        /// Factor used to convert.
        /// </summary>
        private const double Factor = 1000.0d;
        #region IValueConverter Members

        /// <summary>
        /// Converts a Nano to a double number.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The desired type.</param>
        /// <param name="parameter">The parameters.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Converted value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must match "ZeroToDash" exactly, case included, to enable the dash.
            bool isZeroToDash = parameter != null && parameter.ToString().Equals("ZeroToDash");
            if (value == null)
            {
                if (isZeroToDash)
                {
                    return "-";
                }

                return 0;
            }
            else
            {
                int result = 0;
                // Parsing the text lets both ints and numeric strings through, but text with
                // decimals such as "1.5" fails and is passed through unchanged.
                var converted = int.TryParse(value.ToString(), out result);
                if (converted)
                {
                    double oldNumber = result;
                    // A value of -1 shows as an empty string rather than -0.001.
                    if (oldNumber.Equals(-1))
                    {
                        return string.Empty;
                    }
                    var number = oldNumber / NanoToMicroConverter.Factor;
                    if (number == 0)
                    {
                        if (isZeroToDash)
                        {
                            return "-";
                        }
                    }

                    // For example, 1234 nanometres gives 1.234, which is shown as 1.23.
                    return Math.Round(number, 2);
                }
                else
                {
                    return value;
                }
            }
        }

        /// <summary>
        /// Converts a double value to a Nano.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The desired type.</param>
        /// <param name="parameter">The parameters.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Converted value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "0";
            }
            else
            {
                double result = 0;
                // Parses with the current thread culture, not the culture argument.
                var converted = double.TryParse(value.ToString(), out result);
                if (converted)
                {
                    // The cast truncates toward zero, e.g. "1.2345" gives 1234.5 and then 1234.
                    return (int)(result * NanoToMicroConverter.Factor);
                }
                else
                {
                    return value;
                }
            }
        }

        #endregion
    }
}
