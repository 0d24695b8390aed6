/*
 * Fills a placeholder in a late-bound spreadsheet range by scanning one column from top to bottom
 * and overwriting the first cell whose text matches.
 */
namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Waf.Applications;
    using System.Waf.Foundation;
    using System.Windows;

    using Draviza.Common;
    using Draviza.Piro.ViewModels.Views.Robot;


    public partial class RobotPumpParameterServiceViewModel : ViewModel<IRobotPumpParameterServiceView>, IDisposable
    {
        private void SetValueOfCell(dynamic usedRange,
            int column, string placeHolderToFind,
            string newValue, bool setLeftBorderLine = false)
        {
            // Rows start at 1 for the Cells indexer, and Rows.Count is read again through dynamic
            // dispatch on each pass.
            for (int row = 1; row <= usedRange.Rows.Count; row++ )
            {
                dynamic cell = usedRange.Cells[row, column];
                // Value2 is compared through ToString, so a numeric cell matches only its string
                // form, and empty cells are skipped.
                if (cell != null && cell.Value2 != null && cell.Value2.ToString() == placeHolderToFind)
                {
                    if(setLeftBorderLine)
                        cell.Borders[7].LineStyle = 1;
                    cell.Value2 = newValue;
                    // Only the first match is changed; if nothing matches, the range is left as it
                    // was.
                    break;
                }
            }
        }
    }
}
