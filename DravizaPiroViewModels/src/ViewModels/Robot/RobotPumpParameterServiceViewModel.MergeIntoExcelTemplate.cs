/*
 * Fills a pump-parameter Excel template through COM automation and saves the filled copy under the
 * target path. Scalar values replace placeholder cells. Each list placeholder (offset axes,
 * reference positions, correction offsets) grows into one row per entry, with an index label
 * beside each value. SaveExistingExcelProcesses runs before Excel is launched, and
 * KillAllNewExcelProcesses runs last in the finally block, even when filling or saving throws.
 */
using System;
using System.Globalization;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views.Robot;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    public partial class RobotPumpParameterServiceViewModel : System.Waf.Applications.ViewModel<IRobotPumpParameterServiceView>, IDisposable
    {
        private void LoadExcelTemplateAndMergeInPumpParameters(PumpParameters pumpParameters, string targetFilePath)
        {
            _logger.Info("In LoadExcelTemplateAndMergeInPumpParameters...");
            SaveExistingExcelProcesses();
            var excelType = Type.GetTypeFromProgID("Excel.Application");
            dynamic excel = Activator.CreateInstance(excelType);
            // Turning off alerts keeps Excel from showing dialogs, such as the overwrite prompt on
            // SaveAs, which would block unattended automation.
            excel.DisplayAlerts = false;
            dynamic workbook = null;
            try
            {
                workbook = excel.Workbooks.Open(_pumpParameterExcelPath);
                // Excel collections are 1-based, so this takes the first worksheet.
                dynamic sheet = workbook.Worksheets.Item[1];
                dynamic usedRange = sheet.UsedRange;
                
                // set memory version, pump characteristics, motor characteristics
                SetValueOfCell(usedRange, 5, "${MEMORY_VERSION}", pumpParameters.MemoryVersion.ToString());
                SetValueOfCell(usedRange, 5, "${PUMP_TYPE}", pumpParameters.PumpType.ToString());
                SetValueOfCell(usedRange, 5, "${PUMP_GENERATION}", pumpParameters.PumpGeneration.ToString());
                SetValueOfCell(usedRange, 5, "${PUMP_SERIAL_NUMBER}", pumpParameters.PumpSerialnumber);
                
                SetValueOfCell(usedRange, 5, "${MOTOR_TYPE}", pumpParameters.MotorType.ToString());
                SetValueOfCell(usedRange, 5, "${MOTOR_SHAFT_INCLINATION}", pumpParameters.MotorMmPerStep.ToString());
                SetValueOfCell(usedRange, 5, "${MOTOR_VOLUME_RESOLUTION}", pumpParameters.MotorNlPerStep.ToString());
                // The timestamp is searched in column 9, not column 5, and uses the general "G"
                // format of the current culture.
                SetValueOfCell(usedRange, 9, "${DATE_TIME}", DateTime.Now.ToString("G", CultureInfo.CurrentCulture));
                
                // set offset axes
                int rowNumber = FindRowNumberForCellContent(usedRange, 5, "${OFFSET_AXES}");
                if (rowNumber >= 0)
                {
                    // Count - 1 rows are added after the placeholder row, so that row plus the new
                    // ones hold every entry. For example, 3 axes insert 2 rows and fill rowNumber,
                    // rowNumber + 1 and rowNumber + 2.
                    InsertRowsBeforRowNumber(usedRange, rowNumber + 1, pumpParameters.OffsetAxes.Count - 1);
                    for (var i = 0; i < pumpParameters.OffsetAxes.Count; i++)
                    {
                        // The value goes in column 5 and the index label, such as "0:", goes in
                        // column 4 of the same row.
                        SetValueOfCell(usedRange, rowNumber + i, 5, pumpParameters.OffsetAxes[i].ToString(), true);
                        SetValueOfCell(usedRange, rowNumber + i, 4, i + ":");
                    }
                }
                
                // set position reference positions
                rowNumber = FindRowNumberForCellContent(usedRange, 5, "${REFERENCE_POSITIONS}");
                if (rowNumber >= 0)
                {
                    InsertRowsBeforRowNumber(usedRange, rowNumber + 1, pumpParameters.PositionsReferencePositions.Count - 1);
                    for (var i = 0; i < pumpParameters.PositionsReferencePositions.Count; i++)
                    {
                        SetValueOfCell(usedRange, rowNumber + i, 5, pumpParameters.PositionsReferencePositions[i].ToString(), true);
                        SetValueOfCell(usedRange, rowNumber + i, 4, i + ":");
                    }
                }
                
                // set corrections volume offsets
                rowNumber = FindRowNumberForCellContent(usedRange, 5, "${CORRECTION_OFFSETS_FIRST_COLUMN}");
                if (rowNumber >= 0) {
                    // This block inserts as many rows as the table has entries per column, which
                    // is the second dimension's length.
                    InsertRowsBeforRowNumber(usedRange, rowNumber + 1, pumpParameters.CorrectionValuesForArea.GetLength(1));
                    for (var i = 0; i < pumpParameters.CorrectionValuesForArea.GetLength(1); i++) {
                        SetValueOfCell(usedRange, rowNumber + i, 4, i + ":");
                    }
                    // Each first-dimension index i owns a pair of columns: area at 5 + 2i and
                    // volume at 6 + 2i. For example, i = 1 writes columns 7 and 8. The volume
                    // array is read with the area array's bounds.
                    for (var i = 0; i < pumpParameters.CorrectionValuesForArea.GetLength(0); i++) {
                        for(var j =0; j < pumpParameters.CorrectionValuesForArea.GetLength(1); j++) {
                            SetValueOfCell(usedRange, rowNumber + j, 5 + i * 2, pumpParameters.CorrectionValuesForArea[i, j].ToString(), true);
                            SetValueOfCell(usedRange, rowNumber + j, 6 + i * 2, pumpParameters.CorrectionValuesForVolume[i, j].ToString());
                        }
                    }
                }
                
                // SaveAs writes to the target path, so the template file at
                // _pumpParameterExcelPath is left unchanged.
                workbook.SaveAs(targetFilePath);
                
            }
            finally
            {
                // The workbook stays null when Open throws, so there is nothing to close.
                if (workbook != null)
                {
                    try
                    {
                        // Close and Quit each have their own try block, so a failure in one is
                        // logged and the cleanup that follows still runs.
                        workbook.Close();
                    }
                    catch (Exception ex)
                    {
                        this._logger.ErrorException(ex.Message, ex);
                    }
                }

                try
                {
                    excel.Quit();
                }
                catch (Exception ex)
                {
                    this._logger.ErrorException(ex.Message, ex);
                }

                // This runs after Quit on every path, including after a failed open or save.
                KillAllNewExcelProcesses();
            }
        }
    }
}
