/*
 * Reads pump parameters from a user Excel workbook through COM automation and returns them as a
 * PumpParameters object. It snapshots the running Excel processes, starts its own Excel instance,
 * and reads values from the first worksheet's used range: fixed cells, then blocks found by the
 * marker texts "Positionen" and "Korrekturwerte" in column 2. Strings are parsed into typed fields
 * only after all cells are read. The finally block closes the workbook, quits Excel and calls
 * KillAllNewExcelProcesses, which relies on the snapshot taken before Excel was created.
 */
using System;
using System.Linq;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using Draviza.Piro.ViewModels.Views.Robot;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService;
using System.Waf.Applications.Services;
using Draviza.Piro.Reports;
using System.Windows;
using Microsoft.Win32;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    #region RobotPumpParameterServiceViewModel

    /// <summary>
    /// ViewModel for the RobotPumpParameterServiceView
    /// </summary>
    public partial class RobotPumpParameterServiceViewModel : ViewModel<IRobotPumpParameterServiceView>, IDisposable
    {

        /// <summary>
        /// Loads from excel file and returns pump parameters
        /// </summary>
        private PumpParameters LoadUserExcelFileAndReturnPumpParameters(string userExcelPath)
        {
            _logger.Info("In LoadUserExcelFileAndReturnPumpParameters...");
            
            var returnObj = new PumpParameters();

            // save existing Excel processes
            SaveExistingExcelProcesses();

            // Create an instance of Excel
            var typoExcel = Type.GetTypeFromProgID("Excel.Application");
            // dynamic gives late binding, so Excel members are resolved at runtime.
            dynamic excel = Activator.CreateInstance(typoExcel);
            // Suppresses Excel dialogs that would otherwise block the automation calls.
            excel.DisplayAlerts = false;

            // Declared outside the try so the finally can close it; it stays null if Open throws,
            // and Close is then skipped.
            dynamic xlWorkBookUserFile = null;
            try
            {
                xlWorkBookUserFile = excel.Workbooks.Open(userExcelPath);

                // Excel collections are 1-based, so Item[1] is the first worksheet.
                var xlWorkSheetUserFile = xlWorkBookUserFile.Worksheets.Item[1];
                var userFile = xlWorkSheetUserFile.UsedRange;

                // Fixed cell coordinates, so the sheet layout must match exactly.
                string memoryVersion = GetValueOfCell(userFile, 6, 5);
                string pumpType = GetValueOfCell(userFile, 9, 5);
                string pumpGeneration = GetValueOfCell(userFile, 10, 5);
                string pumpSerialnumber = GetValueOfCell(userFile, 11, 5);
                string motorType = GetValueOfCell(userFile, 14, 5);
                string motorMmPerStep = GetValueOfCell(userFile, 15, 5);
                string motorNlPerStep = GetValueOfCell(userFile, 16, 5);

                var axesOffsetArray = new string[]
                {
                    GetValueOfCell(userFile, 19, 5),
                    GetValueOfCell(userFile, 20, 5),
                    GetValueOfCell(userFile, 21, 5)
                };

                // The four reference positions are read from the four rows below this marker row.
                int rowStartIndex = FindRowNumberForCellContent(userFile, 2, "Positionen");

                var referencePositionArray = new string[]
                {
                    GetValueOfCell(userFile, rowStartIndex + 1, 5),
                    GetValueOfCell(userFile, rowStartIndex + 2, 5),
                    GetValueOfCell(userFile, rowStartIndex + 3, 5),
                    GetValueOfCell(userFile, rowStartIndex + 4, 5)
                };

                int rowStartIndex2 = FindRowNumberForCellContent(userFile, 2, "Korrekturwerte");

                var areasArray = new string[3, 64];
                var volumeArray = new string[3, 64];

                // Correction data begins three rows below the marker; a marker at row 30 gives a
                // first data row of 33.
                rowStartIndex2 = rowStartIndex2 + 3;

                // Each j selects a column pair: j=0 uses columns 5/6, j=1 uses 7/8, j=2 uses 9/10,
                // with area first and volume second.
                for (int j = 0; j < 3; j++)
                {
                    var valueIndex = 0;
                    // With 100 rows and a start row of 33, up to 67 reads are allowed, but the
                    // break at 64 keeps the index inside the array. With fewer rows, the remaining
                    // entries stay null.
                    for (var i = 0; i < userFile.Rows.Count - rowStartIndex2; i++)
                    {
                        areasArray[j, valueIndex] = GetValueOfCell(userFile, rowStartIndex2 + valueIndex, 5 + (j * 2));
                        volumeArray[j, valueIndex] = GetValueOfCell(userFile, rowStartIndex2 + valueIndex, 6 + (j * 2));

                        valueIndex++;

                        if (valueIndex >= 64)
                        {
                            break;
                        }
                    }
                }

                try
                {
                    // Byte.Parse throws on non-numeric text or values above 255, and the catch
                    // below handles it.
                    returnObj.MemoryVersion = Byte.Parse(memoryVersion); 
                    returnObj.PumpType = Byte.Parse(pumpType); 
                    returnObj.PumpGeneration = Byte.Parse(pumpGeneration); 
                    returnObj.PumpSerialnumber = pumpSerialnumber; 
                    returnObj.MotorType = Byte.Parse(motorType); 
                    returnObj.MotorMmPerStep = UInt32.Parse(motorMmPerStep); 
                    returnObj.MotorNlPerStep = UInt16.Parse(motorNlPerStep);
                    
                    returnObj.ParseOffsetAxesArray(axesOffsetArray);
                    returnObj.ParseReferencePositionsArray(referencePositionArray);
                    returnObj.ParseCorrectionValuesForArea(areasArray);
                    returnObj.ParseCorrectionValuesForVolume(volumeArray);
                      
                    return returnObj;
                }
                catch (Exception exc)
                {
                    // The original exception is kept as the inner exception; the finally block
                    // still runs.
                    throw new Exception("PumpParameterParseError", exc);
                }


            }
            finally
            {
                if (xlWorkBookUserFile != null)
                {
                    try
                    {
                        // Errors from Close and Quit are only logged, so cleanup continues.
                        xlWorkBookUserFile.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorException(ex.Message, ex);
                    }
                }

                try
                {
                    excel.Quit();
                }
                catch (Exception ex)
                {
                    _logger.ErrorException(ex.Message, ex);
                }

                // Runs even if Quit failed.
                KillAllNewExcelProcesses();

            }
        }

    }




    #endregion
}
