/*
 * Computes a data grid dimension from bound values, with the converter parameter choosing how.
 * "Height" subtracts every later value from the first. "Width" raises the first value to at least
 * the grid's total column width. A numeric parameter subtracts that offset. Each computed size
 * then loses a 10-unit margin.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Draviza.Piro.Presentation.Views
{
    public class DataGridSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if ((String)parameter == "Height")
            {
                var height = (double)values[0];
                for (var i = 1; i < values.Length; i++)
                    height -= (double)values[i];
                // The height is clamped to at least 43 before the margin. For example, 200 - 150 -
                // 30 = 20 is raised to 43, and 33 is returned.
                return Math.Max(height, 43) - 10;
            }
            else if ((String)parameter == "Width")
            {
                var width = (double)values[0];
                var grid = (DataGrid)values[1];

                // Columns get a 25-unit allowance on top of their summed actual widths.
                double _width = 25;
                foreach (var item in grid.Columns)
                {
                    _width += item.ActualWidth;
                }

                return Math.Max(width, _width) - 10;

            }
            else
            {
                int offset;
                var success = int.TryParse(parameter.ToString(), out offset);
                if (success)
                {
                    var width2 = (double)values[0];
                    var newWidth = width2 - offset - 10;
                    // A numeric offset result below 50 is raised to 50. A non-numeric parameter
                    // falls through to the same 50.
                    return newWidth < 50 ? 50 : newWidth;
                }
            }

            return 50;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
