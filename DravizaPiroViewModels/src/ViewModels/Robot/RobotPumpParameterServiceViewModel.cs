/*
 * Moves pump parameters between the robot and Excel workbooks for a service dialog. Export reads
 * every pump value through the robot API into a PumpParameters object and merges it into a
 * template workbook saved under the chosen name. Import parses a user workbook into
 * PumpParameters, sends each value through the matching robot API setter, and then calls
 * UpdatePumpEeprom. Failures are reported through the application controller's dialogs and logged,
 * and Close closes the view and then disposes.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.Views.Robot;
using Draviza.Common.Texts;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Draviza.Piro.ViewModels.ViewModels.Robot
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RobotPumpParameterServiceViewModel : System.Waf.Applications.ViewModel<IRobotPumpParameterServiceView>, IDisposable
    {
        private IApplicationController _applicationController;
        private readonly IRobotAPI _robotApi;

        #region ApplicationCommands
        public ICommand CloseCommand { get; set; }
        
        public ICommand SaveToExcelCommand { get; set; }
        public ICommand ReadFromExcelCommand { get; set; }
        #endregion

        private Logger _logger;
        private bool _isDisposed;

        private List<Process> _existingExcelProcesses = new List<Process>();

        [ImportingConstructor]
        public RobotPumpParameterServiceViewModel(IRobotPumpParameterServiceView view, IApplicationController applicationController, IRobotAPI robotApi) : base(view)
        {
            _applicationController = applicationController;

            // Set ApplicationCommands in contructor
            SaveToExcelCommand = new RobotPumpParameterSaveToExcelAppCmd(_applicationController, this, @"\Settings\PumpParameterService");
            ReadFromExcelCommand = new RobotPumpParameterLoadFromExcelAppCmd(_applicationController, this, @"\Settings\PumpParameterService");

            CloseCommand = new RobotPumpParameterCloseViewAppCmd(_applicationController, this);

            _robotApi = robotApi;

            _logger = new Logger(this, "RobotPumpParameterServiceViewModel");
        }

        #region ApplicationCommands
        public void Close()
        {
            // The InvalidOperationException is swallowed so that Dispose below still runs when the
            // window cannot be closed.
            try
            {
                ViewCore.Close();
            }
            catch (System.InvalidOperationException) { } // Ignore the Exception if the Window cannot be closed
            Dispose();
        }
        #endregion

        /// <summary>
        /// Control the view
        /// </summary>
        public void ShowDialog(Object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Works in two phases, parse and then write. Either phase returns early on failure, so the
        /// success dialog appears only when both finish.
        /// </summary>
        public void OpenExcelFileAndWritePumpParametersToE2Prom(string fileName)
        {
            PumpParameters newPumpParameters;
            
            try
            {
                newPumpParameters = LoadUserExcelFileAndReturnPumpParameters(fileName);
            }
            catch (Exception e)
            {
                // Parse failures are recognised by the exception's message text, not by its type.
                // They get a localised warning, while any other exception shows its raw message in
                // an error dialog.
                if (e.Message == "PumpParameterParseError")
                {
                    _logger.ErrorException(e.Message, e);
                    _applicationController.ShowWarningMessageDialog(ModuleTexts.GetText("PumpParameterParseError", "An error happened while parsing the pump parameters. Please check the logfile for details."), false);
                }
                else
                {
                    _applicationController.ShowErrorMessageDialog(e.Message, e);
                    _logger.ErrorException(e.Message, e);
                }
                return;
            }

            // copy file pump parameters to robot
            try
            {
                // The setters run one after another. If any of them throws, the values sent before
                // it have already gone to the robot, but UpdatePumpEeprom is skipped and a warning
                // is shown.
                _robotApi.SetPumpType(newPumpParameters.PumpType);
                _robotApi.SetPumpGeneration(newPumpParameters.PumpGeneration);
                _robotApi.SetPumpSerialNumber(newPumpParameters.PumpSerialnumber);
                
                _robotApi.SetPumpMotorType(newPumpParameters.MotorType);
                // MotorMmPerStep maps to shaft inclination and MotorNlPerStep maps to resolution,
                // the same pairing ReadPumpParameters uses when reading. MemoryVersion is read but
                // never written.
                _robotApi.SetPumpShaftInclination(newPumpParameters.MotorMmPerStep);
                _robotApi.SetPumpResolution(newPumpParameters.MotorNlPerStep);

                _robotApi.SetPumpAxesOffsets(newPumpParameters.OffsetAxes);
                _robotApi.SetPumpReferencePositions(newPumpParameters.PositionsReferencePositions);
                _robotApi.SetPumpCorrectionValuesForArea(newPumpParameters.CorrectionValuesForArea);
                _robotApi.SetPumpCorrectionValuesForVolume(newPumpParameters.CorrectionValuesForVolume);

                // Runs only after every setter has succeeded.
                _robotApi.UpdatePumpEeprom();
            }
            catch (Exception e)
            {
                _applicationController.ShowWarningMessageDialog(ModuleTexts.GetText("ErrorWhileSendingPumpParameters", "An error happened while sending the pump parameters to the robot. Please check the logfile for details."), false);
                _logger.ErrorException(e.Message, e);
                return;
            }

            _applicationController.ShowInfoMessageDialog(ModuleTexts.GetText("PumpParametersSuccessfullySent", "The pump parameters have been successfully sent to the pump eeprom."));
        }

        public void SavePumpParamsToExcelFile(string fileName)
        {
            // Every exception in the block below is caught, so the cursor reset at the end runs
            // after both success and failure.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                PumpParameters pumpParameters = ReadPumpParameters();

                LoadExcelTemplateAndMergeInPumpParameters(pumpParameters, fileName);
            }
            catch (COMException) 
            {
                _applicationController.ShowWarningMessageDialog(ModuleTexts.GetText("ExcelFileAccessError", "Accessing the given Excel file is not possible. Please check if the file is already opened."), false);
            }
            catch (Exception e)
            {
                _applicationController.ShowWarningMessageDialog(ModuleTexts.GetText("ErrorWhileReadingPumpParameters", "An error happened while reading the pump parameters from the robot. Please check the logfile for details."), false);
                _logger.ErrorException(e.Message, e);
            }

            Mouse.OverrideCursor = null;
        }

        #region Property

        public string PumpParameterServiceHintText
        {
            get
            {
                string tempText = ModuleTexts.GetText("PumpParameterServiceHintText", "PumpParameterServiceHintText");
                // The text stores line breaks as a literal backslash followed by n, which are
                // turned into real newlines here, so "A\\nB" shows as two lines. If no translation
                // is found, the key itself is returned.
                tempText = tempText.Replace("\\n", "\n");
                return tempText;
            }
        }

        #endregion

        /// <summary>
        /// Makes one robot API getter call per field. The resolution is cast to ushort to fit
        /// MotorNlPerStep.
        /// </summary>
        private PumpParameters ReadPumpParameters()
        {
            return new PumpParameters()
            {
                MemoryVersion = _robotApi.GetPumpMemoryVersion(),

                PumpType = _robotApi.GetPumpType(),
                PumpGeneration = _robotApi.GetPumpGeneration(),
                PumpSerialnumber = _robotApi.GetPumpSerialNumber(),

                MotorType = _robotApi.GetPumpMotorType(),
                MotorMmPerStep = _robotApi.GetPumpShaftInclination(),
                MotorNlPerStep = (ushort)_robotApi.GetPumpResolution(),

                OffsetAxes = _robotApi.GetPumpAxesOffsets(),
                PositionsReferencePositions = _robotApi.GetPumpReferencePositions(),
                CorrectionValuesForArea = _robotApi.GetPumpCorrectionValuesForArea(),
                CorrectionValuesForVolume = _robotApi.GetPumpCorrectionValuesForVolume()
            };
        }
    }
}
