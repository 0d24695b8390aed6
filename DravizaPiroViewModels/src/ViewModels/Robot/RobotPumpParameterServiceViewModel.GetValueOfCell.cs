/*
 * Reads one cell of a late-bound range as text, giving an empty string when the cell or its value
 * is null.
 */
using System;
using System.Waf.Applications;

using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    public partial class RobotPumpParameterServiceViewModel : ViewModel<IRobotPumpParameterServiceView>, IDisposable
    {
        private string GetValueOfCell(dynamic range, int row, int column)
        {
            dynamic cell = range.Cells[row, column];
            // Checking both for null keeps ToString from being called on a null value.
            if (cell != null && cell.Value2 != null)
                return cell.Value2.ToString();
            return string.Empty;
        }
    }
}
