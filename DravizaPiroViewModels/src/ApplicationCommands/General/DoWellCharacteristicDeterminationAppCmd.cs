/*
 * Measures the fluid level in a well picked from a menu by running robot level sensing a
 * configurable number of times, then reports each level, the matching volume when the well has a
 * characteristic, and the averages. Execute first checks the project for a tip area and a waste
 * area and moves the robot to reference. Each attempt then fetches a tip through
 * TakeNextAvailableTip or reuses the loaded one, senses, computes the level and, unless the view
 * model asks to keep the tip, disposes it through DoDisposeLoadedTip. The robot API, plate
 * repository and loaded tip are static, so every instance shares them and the loaded tip survives
 * between runs. Once sensing has begun, a finally block handles cleanup, the return to reference
 * and the report.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.RobotService;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.RobotAPI.Exceptions;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.WrapperViewModels;
using Draviza.Common.Texts;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.PathFinder.Exceptions;
using Draviza.Piro.RobotService.PathFinder.Commands;
using Draviza.Piro.AppController;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.RobotService.Exceptions;

namespace Draviza.Piro.ViewModels.ApplicationCommands.General
{
    /// <summary>
    /// Command to determine the fluid level and volume in a well.
    /// </summary>
    public class DoWellCharacteristicDeterminationAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// Resolved from the application context by the first constructor that runs outside
        /// unit-test mode and reused by all later instances; in unit-test mode it is left as it is.
        /// </summary>
        private static IRobotAPI _robotApi;
        private static IPlateRepository _plateRepository;

        /// <summary>
        /// Tip this command believes is on the robot. Because it is static, keep-tip mode can reuse
        /// a tip from an earlier run instead of disposing it; TakeNextAvailableTip or a repository
        /// lookup sets it, and Execute clears it after each disposal.
        /// </summary>
        private static Tip _loadedTip;

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "DoWellCharacteristicDeterminationAppCmd");

        private MainWindowViewModel _viewModel;
        /// <summary>
        /// Z adjustment offset of the most recently fetched tip, printed at the head of the report;
        /// it stays 0 if this instance fetches no tip.
        /// </summary>
        private int _tipAdjustmentOffset = 0;

        /// <constructor_doc src="Serena/serenaCommandAppCmdConstructorDoc"/>
        public DoWellCharacteristicDeterminationAppCmd(IApplicationController appCtrl, MainWindowViewModel viewModel)
            : base(appCtrl)
        {
            var applicationContext = ApplicationContext.Context();

            if (!applicationContext.IsUnitTestMode)
            {
                if (_robotApi == null)
                {
                    _robotApi = applicationContext.GetInstance<IRobotAPI>();
                }
                if (_plateRepository == null)
                {
                    _plateRepository = applicationContext.GetInstance<IPlateRepository>();
                }
            }

            _viewModel = viewModel;
        }

        /// <constructor_doc src="Serena/serenaCommandAppCmdConstructorDoc"/>
        public DoWellCharacteristicDeterminationAppCmd(MainWindowViewModel viewModel)
        {
            // Resolves the static services the same way as the other constructor, but no
            // application controller is passed to the base.
            var applicationContext = ApplicationContext.Context();

            if (!applicationContext.IsUnitTestMode)
            {
                if (_robotApi == null)
                {
                    _robotApi = applicationContext.GetInstance<IRobotAPI>();
                }
                if (_plateRepository == null)
                {
                    _plateRepository = applicationContext.GetInstance<IPlateRepository>();
                }
            }

            _viewModel = viewModel;
        }

        /// <summary_doc src="/Serena/serenaCommandAppCmdExecuteDoc"/>
        public override void Execute(object parameter)
        {            
            try
            {
                // The wrapped object is cast to Position and its allocation to Well; when a cast
                // gives null, the exception that follows is shown as an error dialog by one of the
                // catch blocks.
                if (!(parameter is MenuItemViewModel))
                {
                    return;
                }

                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;

                Position position = (parameter as MenuItemViewModel).WrappedObject as Position;
                Well well = position.Allocation as Well;
                Tip lastTip = null;
                var fluidLevels = new List<int>();
                var tipLowerEdgeZ = new List<int>();

                // The retry count arrives as text from the view model. A non-numeric value throws
                // here and the outer catch reports it, while 0 or less skips the loop, so no
                // report is shown.
                var maxFetchAttempts = Int32.Parse(_viewModel.WellCharacteristicCheckRetryCount);
                int fluidLevel = 0;
                int tipLowerEdgeZAbsolute = 0;

                var tipArea = _applicationController.GetCurrentProject().FindFunctionalArea<TipArea>();
                var wasteArea = _applicationController.GetCurrentProject().FindFunctionalArea<WasteArea>();
                // Both checks run before any robot motion, so returning here leaves the robot
                // untouched.
                if (tipArea == null)
                {
                    string noTipsInProject = _moduleTexts.GetText("NoTipsInProject", "The project contains no tip racks.");
                    _applicationController.ShowWarningMessageDialog(noTipsInProject, false);
                    return;
                }
                if (wasteArea == null)
                {
                    string noWasteInProject = _moduleTexts.GetText("NoWasteInProject", "A waste box or waste hole is missing on the base plate. Please add one.");
                    _applicationController.ShowWarningMessageDialog(noWasteInProject, false);
                    return;
                }       

                try
                {
                    // The reference position is reached and stored on the robot parameters before
                    // any tip handling.
                    _robotApi.MoveToReference();
                    Coordinates3D referencePosition = _robotApi.GetCurrentCoordinates();
                    _applicationController.RobotParam.ReferencePosition = referencePosition;

                    // A leftover tip is dropped when this command does not know its type or when
                    // keep-tip mode is off; in keep-tip mode a known tip is carried into the loop.
                    if (_robotApi.IsTipLoaded() && (_loadedTip == null || 
                        !_viewModel.ShouldKeepTipAttachedDuringCharacteristicCheck))
                    {
                        DoDisposeLoadedTip(null);
                    }

                    // Each attempt gets its tip in one of three ways: fetch a new one when none is
                    // loaded, reuse the cached one, or read the loaded tip's ids from the robot
                    // and look it up in the repository, caching the result in the static field.
                    for (int i=0; i < maxFetchAttempts; i++)
                    {
                        if (!_robotApi.IsTipLoaded())
                        {
                            lastTip = TakeNextAvailableTip(tipArea);
                        }
                        else if (_loadedTip != null)
                        {
                            lastTip = _loadedTip;
                        }
                        else
                        {
                            var loadedTipManumfacturerId = _robotApi.GetTipManufacturerId();
                            var loadedTipId = _robotApi.GetTipId();
                            lastTip = _plateRepository.GetTipForTipIdAndManufacturerId(loadedTipId, loadedTipManumfacturerId);
                            _loadedTip = lastTip;
                        }

                        try
                        {
                            // Sensing starts 15000 above the well's upper edge for the tip and is
                            // bounded by the lower-edge Z computed with 500.
                            Coordinates3D upperWellPartPosition = well.GetRobotUpperEdgeCoordinatesForTip(_loadedTip);
                            upperWellPartPosition.Z += 15000;
                            _robotApi.DoLevelSensing(new PositionXYZ(upperWellPartPosition), 
                                well.GetRobotLowerEdgeCoordinatesForTip(_loadedTip, 500).Z);
                        }
                        catch (TipBlockedException)
                        {
                            // A blocked tip is replaced and the attempt ends without a
                            // measurement, so it still uses up one of the attempts; the next
                            // iteration reuses the new tip through _loadedTip.
                            DoDisposeLoadedTip(lastTip);
                            lastTip = TakeNextAvailableTip(tipArea);
                            continue;
                        }
                        
                        // The pump head Z where sensing stopped is converted to a tip end Z. The
                        // head then moves slowly, keeping X and Y, to the height that puts the tip
                        // end at the well top edge corrected by the plate offset.
                        var currentZAxisPosition = _robotApi.GetCurrentZAxisPosition();
                        tipLowerEdgeZAbsolute = ZAxisCalculationHelper.GetTipEndPosForPumpHeadPos(currentZAxisPosition, lastTip);
                        var currentXAxisPosition = _robotApi.GetCurrentXAxisPosition();
                        var currentyAxisPosition = _robotApi.GetCurrentYAxisPosition();
                        var pumpHeadNextPosition = new PositionXYZ(currentXAxisPosition, currentyAxisPosition, 
                            ZAxisCalculationHelper.GetPumpHeadPosForTipEndPos(well.HeightTopEdge + well.Position.Plate.PositionOffset.Z, lastTip));
                        _robotApi.MoveToPosition(pumpHeadNextPosition, RobotSpeedDef.Slow);

                        // In keep-tip mode a dispense of 30000 without pump reset is tried, and
                        // the tip is cleaned if it throws; then 30000 is aspirated and dispensed
                        // at the current height before cleaning. Otherwise the tip is only emptied
                        // and cleaned.
                        if (_viewModel.ShouldKeepTipAttachedDuringCharacteristicCheck)
                        {
                            try
                            {
                                _robotApi.DispenseVolumeNoPumpReset(30000, Viscosity.Normal);
                            }                                
                            catch (Exception)
                            {
                                _robotApi.CleanTip(Viscosity.Normal);
                            }                                

                            _robotApi.AspirateVolume(30000, pumpHeadNextPosition.Z, pumpHeadNextPosition.Z,false, Viscosity.Normal);
                            _robotApi.DispenseAll();
                            _robotApi.CleanTip(Viscosity.Normal);
                        }
                        else
                        {
                            _robotApi.DispenseAll();
                            _robotApi.CleanTip(Viscosity.Normal);
                        }

                        // The level is the tip end height above the well bottom, minus the plate Z
                        // offset. Example: tip end 42000, top edge 40000, well length 30000 and
                        // plate offset 2000 give 42000 - 10000 - 2000 = 30000 µm.
                        var wellBottomEdgePositionAbsolute = well.HeightTopEdge - well.Length;
                        var platePositionOffsetZ = position.Plate.PositionOffset.Z;

                        fluidLevel = tipLowerEdgeZAbsolute - wellBottomEdgePositionAbsolute - platePositionOffsetZ;
                        fluidLevels.Add(fluidLevel);
                        tipLowerEdgeZ.Add(tipLowerEdgeZAbsolute);

                        // Clearing _loadedTip makes the next attempt fetch a fresh tip.
                        if (!_viewModel.ShouldKeepTipAttachedDuringCharacteristicCheck)
                        {
                            DoDisposeLoadedTip(lastTip);
                            _loadedTip = null;
                        }
                    }
                }
                catch (NotEnoughFluidLeftException)
                {
                    // Running out of fluid ends all remaining attempts and records a level of 0 at
                    // the current tip end height.
                    var currentZAxisPosition = _robotApi.GetCurrentZAxisPosition();
                    tipLowerEdgeZAbsolute = ZAxisCalculationHelper.GetTipEndPosForPumpHeadPos(currentZAxisPosition, lastTip);
                    fluidLevels.Add(0);
                    tipLowerEdgeZ.Add(tipLowerEdgeZAbsolute);
                }
                catch (NoTipLeftException)
                {
                    var noTipLeft = _moduleTexts.GetText("NoTipLeft", "There are not enough tips available. You might have to replace the tip rack when no tip is left during robot run.");
                    _applicationController.ShowWarningMessageDialog(noTipLeft, false);
                }
                catch (NoTipFoundException)
                {
                    var noTipFound = _moduleTexts.GetText("NoTipFoundAtPosition", "No tip found at the given lookup position.");
                    _applicationController.ShowWarningMessageDialog(noTipFound, false);
                }
                catch (Exception ex)
                {
                    // Returning from this catch still runs the finally block, which reports any
                    // levels already gathered.
                    if (ex is DeviceServiceDisconnectedException)
                    {
                        _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("RobotDisconnected", "Device connection lost."), false);
                        return;
                    }

                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
                finally
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;

                    // Robot cleanup is skipped when the robot is disconnected. Otherwise a tip
                    // left over outside keep-tip mode is disposed, and a job returns the robot to
                    // reference.
                    if (_robotApi.IsConnected)
                    {
                        if (!_viewModel.ShouldKeepTipAttachedDuringCharacteristicCheck && _robotApi.IsTipLoaded())
                        {
                            DoDisposeLoadedTip(lastTip);
                            _loadedTip = null;
                        }

                        var moveToReferencePositionJob = new MoveToReferencePositionJob();
                        moveToReferencePositionJob.Init(_applicationController, _robotApi);
                        moveToReferencePositionJob.Execute();
                    }

                    if (fluidLevels.Count > 0)
                    {
                        string message = "Tip adjustment z offset: " + _tipAdjustmentOffset + "\n\n";

                        // Levels are summed as ints and the average uses integer division, so
                        // 30000 and 30001 give 30000 µm.
                        int avgFluidLevel = 0;
                        int avgVolume = 0;

                        for (int i = 0; i < fluidLevels.Count; i++)
                        {
                            avgFluidLevel += fluidLevels[i];
                            message += "Fluid level in well: " + fluidLevels[i] + " µm";

                            if (well.HasCharacteristic)
                            {
                                int volume = 0;

                                // Only positive levels are converted to a volume; a level of 0
                                // shows volume 0 but still counts in the divisor of the average
                                // volume. The characteristic's value is divided by 1000 for
                                // display in µl.
                                if (fluidLevels[i] > 0)
                                {
                                    volume = well.Characteristic.GetVolumeForFluidLevel(fluidLevels[i]);
                                    avgVolume += volume;
                                }

                                message += ", Volume: " + ((double)volume / 1000) + " µl\n";
                            }
                            else
                            {
                                message += "\n";
                            }
                        }

                        // The average volume is computed as a double and printed with two
                        // decimals; for example, volumes 12000 and 0 give 6.00 µl.
                        message += "Avg fluid level in well: " + avgFluidLevel / fluidLevels.Count + " µm, avg volume: " +
                            string.Format("{0:F2}",(((double)avgVolume / 1000) / fluidLevels.Count)) + " µl";

                        _applicationController.ShowInfoMessageDialog(message);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Catches failures raised outside the inner try, such as a bad retry count, a
                // missing position, or errors thrown from the finally block.
                if (ex is DeviceServiceDisconnectedException)
                {
                    _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("RobotDisconnected", "Device connection lost."),false);
                    return;
                }

                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }                        
        }

        /// <summary>
        /// Throws NoTipLeftException when the tip area has no tip left, and Execute turns that into
        /// a warning.
        /// </summary>
        private Tip TakeNextAvailableTip(TipArea tipArea)
        {            
            Tip tip = tipArea.GetNextAvailableTip();
            if (tip == null)
            {
                throw new NoTipLeftException("No tip left on the base plate.");
            }

            // This command object is used by the tip adjustment below, which needs the tip volume.
            FetchTipTCmd fetchTipTCmd = new FetchTipTCmd(new FluidTransport());
            fetchTipTCmd.Volume = tip.Volume;
            fetchTipTCmd.HumanReadableVolume = tip.HumanReadableVolume;

            try
            {
                var fetchTipJob = new FetchTipJob();
                fetchTipJob.Init(_applicationController, _robotApi);
                fetchTipJob.TipVolume = tip.Volume;
                fetchTipJob.Execute();
            }            
            finally
            {
                // The tip is marked unavailable and its renderer redrawn even if the fetch job
                // throws.
                tip.TipState = TipState.Unavailable;

                WorkspaceFrameworkElement workspaceElement = ApplicationContext.Context().GetInstance<WorkspaceFrameworkElement>();
                IObjectRenderer renderer = workspaceElement.Renderer.GetObjectRenderer(tip.Position);

                if (renderer != null)
                {
                    renderer.Invalidate();
                    renderer.Render();
                }
            }

            // The tip is stored in the shared execution holder before adjustment; after
            // AdjustTipJob runs, the loaded tip is read back from that holder.
            ExecutionParamHolder.GetInstance().LastFetchedTip = tip;
            ExecutionParamHolder.GetInstance().LoadedTip = tip;

            _loadedTip = tip;

            // Adjustment runs only when the tip's plate is not yet adjusted and the controller
            // enables it; the offset is then taken from whichever tip results.
            if (!(_loadedTip.Position.Plate as TipPlate).IsAdjusted && _applicationController.IsTipAdjustmentEnabled)
            {
                var adjustTipJob = new AdjustTipJob();
                adjustTipJob.Init(null, _applicationController, fetchTipTCmd, _robotApi);
                adjustTipJob.DoTipAdjustment();
                _loadedTip = ExecutionParamHolder.GetInstance().LoadedTip;
            }

            _tipAdjustmentOffset = _loadedTip.AdjustmentOffsetDeltaZ;
            return _loadedTip;
        }

        private void DoDisposeLoadedTip(Tip loadedTip)
        {            
            // Disposes whatever tip the robot holds by running a DisposeTipJob against the shared
            // robot API.
            DisposeTipJob disposeTipJob = new DisposeTipJob();
            disposeTipJob.Init(_applicationController, _robotApi);
            disposeTipJob.Execute();
        }

        /// <summary_doc src="/Serena/serenaCommandAppCmdCanExecuteDoc"/>
        public override bool CanExecute(object parameter)
        {
            // Enabled only while the robot is connected and idle.
            return _robotApi.IsConnected && _applicationController.RobotState == RobotState.Idle;
        }        
    }
}
