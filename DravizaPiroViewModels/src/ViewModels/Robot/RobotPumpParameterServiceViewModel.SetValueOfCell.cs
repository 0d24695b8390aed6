/*
 * Writes a text value into one cell of a late-bound spreadsheet range, optionally drawing a left
 * border on that cell first.
 */
using Draviza.Piro.ViewModels.Views.Robot;
using System;
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.ViewModels.Robot {
    public partial class RobotPumpParameterServiceViewModel : ViewModel<IRobotPumpParameterServiceView>, IDisposable {

        private void SetValueOfCell(dynamic usedRange, int row, int column, string newValue, bool setLeftBorderLine = false) {
            var cell = usedRange.Cells[row, column];
            // If the cell lookup yields null, nothing happens: neither the border nor the value is
            // written.
            if(cell != null) {
                if(setLeftBorderLine) {
                    // 7 = left edge, 1 = continuous line
                    var border = cell.Borders[7];
                    border.LineStyle = 1;
                }
                // The border is set before this assignment, so it stays in place even if writing
                // the value throws.
                cell.Value2 = newValue;
            }
        }
    }
}
