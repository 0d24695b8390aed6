using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    public partial class RobotPumpParameterServiceViewModel : System.Waf.Applications.ViewModel<IRobotPumpParameterServiceView>, IDisposable
    {
        private const string ExcelProcessName = "EXCEL";

        /// <summary>
        /// The Excel template that the pump parameters are filled into; it is installed beside the
        /// program.
        /// </summary>
        private readonly string _pumpParameterExcelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PumpParameterTemplate.xlsx");

        private readonly ModuleTextsCache ModuleTexts = new ModuleTextsCache("Piro", "RobotPumpParameterServiceViewModel");

        /// <summary>
        /// Remembers the Excel processes running before this view model starts its own instance.
        /// </summary>
        private void SaveExistingExcelProcesses()
        {
            _existingExcelProcesses = Process.GetProcessesByName(ExcelProcessName).ToList();
        }

        /// <summary>
        /// Ends the Excel processes started since SaveExistingExcelProcesses; the user's own stay open.
        /// </summary>
        private void KillAllNewExcelProcesses()
        {
            foreach (Process process in Process.GetProcessesByName(ExcelProcessName))
            {
                if (_existingExcelProcesses.All(existing => existing.Id != process.Id))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorException(ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// The first row (1-based) whose cell in the column holds the text, or -1 when none does.
        /// </summary>
        private int FindRowNumberForCellContent(dynamic range, int column, string content)
        {
            int rowCount = range.Rows.Count;
            for (int row = 1; row <= rowCount; row++)
            {
                if (GetValueOfCell(range, row, column) == content)
                {
                    return row;
                }
            }
            return -1;
        }

        /// <summary>
        /// Inserts count whole rows above the given row; a count below one inserts nothing.
        /// </summary>
        private void InsertRowsBeforRowNumber(dynamic range, int rowNumber, int count)
        {
            for (int i = 0; i < count; i++)
            {
                range.Rows[rowNumber].EntireRow.Insert();
            }
        }

        /// <summary>
        /// Closing the view disposes the view model; it holds no resources beyond the Excel
        /// instances, which each call ends itself.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }
    }
}
