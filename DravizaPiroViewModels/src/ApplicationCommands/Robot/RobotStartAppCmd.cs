/*
 * Prepares the current project for a robot run and then posts StatusNotification.Ok. When the
 * robot is connected, it refuses to start while the lid is open and saves the project through
 * SaveProjectApplicationCommand. It then fills the project's ProjectExecutionInfo with the
 * software version, user, robot, pump, settings and plate database details. A cancelled save
 * returns before the status is posted; with a disconnected robot none of the preparation runs and
 * Ok is posted at once. CanExecute requires every line of the start wizard list passed as the
 * parameter to be checked.
 */
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    public class RobotStartAppCmd : ApplicationCommandBase
    {
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotStartAppCmd");

        public RobotStartAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override void Execute(object parameter)
        {
            ApplicationContext ac = ApplicationContext.Context();
            IRobotAPI robotApi = ac.CompositionContainer.GetExportedValue<IRobotAPI>();
            // Stays null unless the robot is connected and the lid is closed, and it is only read
            // inside that branch.
            IPlateRepository _repository = null;

            if (robotApi.IsConnected)
            {
                // If the lid is open, do not permit execution.
                if (robotApi.IsLidOpen())
                {
                    // Returning here after the warning skips the save, the execution info and the
                    // Ok status.
                    _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("CloseRobotLid", "Please close robot lid first before you can run a project."), false);
                    return;
                }
                else
                {
                    _repository = ac.GetInstance<IPlateRepository>();

                    AppDomain currentAppDomain = AppDomain.CurrentDomain;
                    // Get all Assemblies in AppDomain  
                    Assembly[] assemblies = currentAppDomain.GetAssemblies();
                    // An assembly named exactly "Piro" must be loaded; with none, ElementAt(0)
                    // throws ArgumentOutOfRangeException, which this method does not catch.
                    IEnumerable<Assembly> queryAssemblies = assemblies.Where(a => a.GetName().Name.Equals("Piro"));

                    string majorVersion = queryAssemblies.ElementAt(0).GetName().Version.Major.ToString("00");
                    string minorVersion = queryAssemblies.ElementAt(0).GetName().Version.Minor.ToString("00");
                    string revisionVersion = queryAssemblies.ElementAt(0).GetName().Version.Revision.ToString();
                    string buildVersion = queryAssemblies.ElementAt(0).GetName().Version.Build.ToString("0000");
                    string versionFormatString = majorVersion + "." + minorVersion + "." + buildVersion + " Build: " + revisionVersion;

                    string projectFileName = _applicationController.GetCurrentProject().ProjectLocation;
                    // This is captured before the save, so it holds the location the project had
                    // when the command started, or stays null for a project with no location.
                    string basedOnProjectName = null;

                    _applicationController.GetCurrentProject().ProjectExecutionInfo.SoftwareVersion = versionFormatString;

                    if (!string.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectLocation))
                    {
                        basedOnProjectName = _applicationController.GetCurrentProject().ProjectLocation;
                    }

                    if (robotApi.IsConnected == true)
                    {
                        try
                        {
                            SaveProjectApplicationCommand saveCmd = new SaveProjectApplicationCommand(_applicationController);
                            // "PreRobotRun" is passed as the save command's parameter;
                            // ProjectLocation is read again afterwards so ProjectFileName records
                            // the location as it stands after the save.
                            saveCmd.Execute("PreRobotRun");
                            projectFileName = _applicationController.GetCurrentProject().ProjectLocation;
                        }
                        catch (FileSaveAbortedException)
                        {
                            // If the user cancels the save operation for whatever reason, we need to abort the command and return,
                            // so the program does not move into the robot run mode.

                            return;
                        }

                        // The pump volume reported by the robot, minus 500, is stored on the
                        // controller's RobotParam.
                        _applicationController.RobotParam.PumpVolume = robotApi.GetPumpVolume() - 500;

                        // The block below copies the project's settings and the robot and pump
                        // identity into ProjectExecutionInfo, using their values at start time.
                        Project project = _applicationController.GetCurrentProject();
                        project.ProjectExecutionInfo.User = Environment.UserName;
                        project.ProjectExecutionInfo.RobotFirmwareVersion = _applicationController.RobotParam.FirmwareVersion;
                        project.ProjectExecutionInfo.RobotSerialNumber = _applicationController.RobotParam.RobotSerialNumber;
                        project.ProjectExecutionInfo.IsMultidispensingEnabled = project.IsMultidispensing;
                        project.ProjectExecutionInfo.IsLevelSensingEnabled = project.ShouldUseLevelsensingForDefinedWells;
                        project.ProjectExecutionInfo.LevelSensingEachTimesCount = project.LevelSensingNTimes;
                        project.ProjectExecutionInfo.IsSkipMissingSamplesEnabled = project.ShouldSkipMissingSamples;
                        project.ProjectExecutionInfo.IsHepaEnabled = project.IsHepaFilterActivated;
                        project.ProjectExecutionInfo.IsForceTipChangeEnabled = project.ShouldForceTipChange;
                        project.ProjectExecutionInfo.PumpSerialNumber = robotApi.GetPumpSerialNumber();
                        project.ProjectExecutionInfo.ProjectFileName = projectFileName;
                        project.ProjectExecutionInfo.BasedOnProjectName = basedOnProjectName;
                        // _repository was fetched earlier in this branch, so it is set here.
                        project.ProjectExecutionInfo.PlateDatabaseVersion = _repository.CurrentVersion;
                    }

                }
            }
            // This line is reached for a disconnected robot and after a completed preparation;
            // only the lid-open and cancelled-save paths skip it.
            _applicationController.NotifyStatus(StatusNotification.Ok);
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                // Any parameter that is not this collection type, including null, makes the
                // command unavailable.
                AsyncObservableCollection<RobotStartWizardLineViewModel> wizardList = parameter as AsyncObservableCollection<RobotStartWizardLineViewModel>;
                if (wizardList != null)
                {
                    bool runEnabled = true;
                    // One unchecked line disables the run, so three lines with one unchecked
                    // return false, while an empty list leaves runEnabled true.
                    foreach (RobotStartWizardLineViewModel wizardItem in wizardList)
                    {
                        if (wizardItem.IsChecked == false)
                        {
                            runEnabled = false;
                        }
                    }
                    return runEnabled;
                }
                return false;
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
                return false;
            }
        }
    }
}
