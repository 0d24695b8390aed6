using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.ProjectCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.ContinuousProjectRun;
using Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox;
using Draviza.Piro.ViewModels.ApplicationCommands.General;
using Draviza.Piro.ViewModels.ApplicationCommands.Hardware;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.ViewModels.Dialogs;
using Draviza.Piro.ViewModels.ViewModels.MenuItemViewModels;
using Draviza.Piro.ViewModels.ViewModels.Password;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using Draviza.Piro.ViewModels.Views;
using Microsoft.Win32;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using PostRunReportType = Draviza.Piro.AppController.Services.ProjectService.PostRunReportType;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The main window's model: the commands of the ribbon and the deck's context menu, the tabs that
    /// the service and development commands show, the move mode, the well-characteristic check's
    /// settings and the continuous run of two projects.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class MainWindowViewModel : ViewModel<IMainWindowView>
    {
        private readonly IApplicationController _applicationController;
        private Visibility _serviceTabVisibility = Visibility.Collapsed;
        private Visibility _developmentTabVisibility = Visibility.Collapsed;
        private string _wellCharacteristicCheckRetryCount = "3";
        private bool _shouldKeepTipAttachedDuringCharacteristicCheck;
        private TipPlate _continuousProjectRunSelectedSourceTipRack;
        private TipPlate _continuousProjectRunSelectedTargetTipRack;
        private int _continuousProjectRunIndex;
        private ICommand _plateSelectedCommand;
        private ICommand _zoomFitScreenCommand;
        private ICommand _zoomInCommand;
        private ICommand _zoomOutCommand;
        private readonly ICommand _functionalAreaCommand;

        [ImportingConstructor]
        public MainWindowViewModel(IMainWindowView view, IApplicationController applicationController, AppController.Clipboard.Clipboard clipboard)
            : base(view)
        {
            _applicationController = applicationController;
            CutCommand = new ApplicationCommands.Clipboard.CutToClipboardAppCmd(applicationController);
            CopyCommand = new ApplicationCommands.Clipboard.CopyToClipboardAppCmd(applicationController);
            PasteCommand = new ApplicationCommands.Clipboard.PasteFromClipboardAppCmd(applicationController, clipboard);
            DeleteCommand = new DeleteButtonAppCmd(applicationController);
            DeleteKeyCommand = new DeleteKeyAppCmd(applicationController);
            ShowTransportsCommand = new ShowTransportsApplicationCommand(applicationController);

            // The ribbon's and the application menu's commands; the dialogs open with the main
            // window as their owner.
            NewProjectCommand = new NewProjectApplicationCommand(applicationController);
            NewDefaultProjectCommand = new DefaultProjectCreateApplicationCommand(applicationController);
            OpenProjectCommand = new OpenProjectApplicationCommand(applicationController);
            SaveProjectCommand = new SaveProjectApplicationCommand(applicationController);
            SaveDefaultProjectCommand = new SaveDefaultProjectApplicationCommand(applicationController);
            DefineTemplatePasswordCommand = new TemplateOpenDefinePasswordAppCmd(applicationController, this);
            ImportFilterCommand = new DelegateCommand(entry =>
            {
                ((ImportFilterMenuViewModel)entry).Filter.ShowDialog(View);
                new SampleImportApplicationCommand(applicationController).Execute(entry);
            }, null);
            ExportFilterCommand = new DelegateCommand(filter => ((IExportFilter)filter).ShowDialog(View), null);
            ExitProgramCommand = new ExitProgramApplicationCommand(applicationController);
            StopAddPlateModeCommand = new StopAddPlateModeApplicationCommand(applicationController);
            UndoCommand = new UndoApplicationCommand(applicationController);
            RedoCommand = new DelegateCommand(() => CUndoManager.GetInstance().Redo());
            _functionalAreaCommand = new FunctionalAreaEnabledApplicationCommand(applicationController);
            UseGraphicCardAccelerationCommand = new UseGraphicCardAccelerationAppCmd(applicationController);
            RobotStartCommand = new DelegateCommand(() => ApplicationContext.Context().GetInstance<RobotStartWizardViewModel>().ShowDialog(View));
            RobotStopCommand = new RobotStopAppCmd(applicationController);
            RobotPauseCommand = new RobotPauseAppCmd(applicationController);
            ShowPostRunReportCommand = new DelegateCommand(ShowPostRunReport, null);
            var uvProgramStop = new UVProgramStopAppCmd(applicationController);
            UVProgramCommand = new DelegateCommand(isChecked =>
            {
                if ((bool)isChecked)
                    ApplicationContext.Context().GetInstance<RobotUVProgramPreStartDialogViewModel>().ShowDialog(View);
                else if (uvProgramStop.CanExecute(null))
                    uvProgramStop.Execute(null);
            }, null);
            ServiceTabVisibilityCommand = new ServiceTabVisibilityAppCmd(applicationController, this);
            DevelopmentTabVisibilityCommand = new DevelopmentTabVisibilityAppCmd(applicationController, this);
            CalibrationCommand = new DelegateCommand(() => ApplicationContext.Context().GetInstance<CalibrationEnterServiceCodeViewModel>().ShowDialog(View));
            PipettingHeadDatesCommand = new DelegateCommand(() => ApplicationContext.Context().GetInstance<EnterPasswordViewModel>().ShowDialog(View, PasswordTargetDialog.PipettingHeadDateDialog));
            PumpParametersCommand = new DelegateCommand(() => ApplicationContext.Context().GetInstance<EnterPasswordViewModel>().ShowDialog(View, PasswordTargetDialog.LoadSavePumpParameters));
            MainboardSerialNumberCommand = new DelegateCommand(() => ApplicationContext.Context().GetInstance<RestoreMainboardParametersEnterSerialNumberViewModel>().ShowDialog(View));
            PumpWarmupCommand = new DelegateCommand(() => ApplicationContext.Context().GetInstance<PumpWarmupDialogViewModel>().ShowDialog(View));
            RobotMovementCommand = new DelegateCommand(() => ApplicationContext.Context().GetInstance<RobotMovementViewModel>().ShowDialog(View));
            var wellCharacteristic = new DoWellCharacteristicDeterminationAppCmd(applicationController, this);
            // The check runs on the first selected position.
            WellCharacteristicCommand = new DelegateCommand(() =>
            {
                Position position = _applicationController.SelectedItems.OfType<Position>().FirstOrDefault();
                if (position != null && wellCharacteristic.CanExecute(null))
                    wellCharacteristic.Execute(new MenuItemViewModel(position));
            });
            ContinuousProjectRunStartCommand = new ContinuousProjectRunStartRobotAppCmd(this, applicationController);
            ContinuousProjectRunPauseCommand = new ContinuousProjectRunPauseRobotAppCmd(applicationController);
            // The continuous run's stop ends the continuous run (as after its second project), then
            // stops the robot as the ribbon's stop does.
            var robotStop = new RobotStopAppCmd(applicationController);
            ContinuousProjectRunStopCommand = new DelegateCommand(() =>
            {
                _continuousProjectRunIndex = 2;
                LoadNextContinuousProjectAndExecuteIt(false);
                if (robotStop.CanExecute(null))
                    robotStop.Execute(null);
            });

            // A replaced project or changed settings (also by undo) are read again by the window, and
            // so is the recently used list when a project file is added to it.
            applicationController.NotifyDataChangedEvent += (sender, e) =>
            {
                if (e.Hint == DataChangedHint.ModelReplaced || e.Hint == DataChangedHint.ProjectSettingsUpdated)
                    RaiseAllPropertiesChanged();
                else if (e.Hint == DataChangedHint.ProjectFilePathAffected)
                    RaisePropertyChanged("MostRecentlyUsed");
            };
            // An unlocked template may be edited: the window reads its enabled states again.
            applicationController.NotifyStatusEvent += (sender, e) =>
            {
                if (e.StatusNotification == AppController.StatusEvents.StatusNotification.PasswordProtectedTemplateRemoved)
                    RaiseAllPropertiesChanged();
            };
        }

        /// <summary>
        /// The parts the main window shows: the navigation tree, the deck and the detail pane of the
        /// selection (made when the window first asks for them).
        /// </summary>
        public object NavigationView
        {
            get { return ApplicationContext.Context().GetInstance<NavigationViewModel>().View; }
        }

        public object PlatesView
        {
            get { return ApplicationContext.Context().GetInstance<PlatesViewModel>().View; }
        }

        public DetailViewModel Detail
        {
            get { return ApplicationContext.Context().GetInstance<DetailViewModel>(); }
        }

        public ICommand CutCommand { get; private set; }

        public ICommand CopyCommand { get; private set; }

        public ICommand PasteCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public ICommand DeleteKeyCommand { get; private set; }

        public ICommand ShowTransportsCommand { get; private set; }

        public ICommand NewProjectCommand { get; private set; }

        public ICommand NewDefaultProjectCommand { get; private set; }

        /// <summary>
        /// Parameter null: a project, "OpenTemplate": a template, chosen in the file dialog; a file
        /// name (an entry of the recently used list): that project.
        /// </summary>
        public ICommand OpenProjectCommand { get; private set; }

        /// <summary>
        /// Parameter "fromMenu", "SaveAs" or "SaveTemplate".
        /// </summary>
        public ICommand SaveProjectCommand { get; private set; }

        public ICommand SaveDefaultProjectCommand { get; private set; }

        public ICommand DefineTemplatePasswordCommand { get; private set; }

        /// <summary>
        /// Parameter an entry of SampleImportFilters: shows its filter's dialog.
        /// </summary>
        public ICommand ImportFilterCommand { get; private set; }

        /// <summary>
        /// Parameter a filter of ReactionExportFilters: shows its dialog.
        /// </summary>
        public ICommand ExportFilterCommand { get; private set; }

        public ICommand ExitProgramCommand { get; private set; }

        public ICommand StopAddPlateModeCommand { get; private set; }

        public ICommand UndoCommand { get; private set; }

        public ICommand RedoCommand { get; private set; }

        /// <summary>
        /// Parameter whether the graphics card is to be used.
        /// </summary>
        public ICommand UseGraphicCardAccelerationCommand { get; private set; }

        public ICommand RobotStartCommand { get; private set; }

        public ICommand RobotStopCommand { get; private set; }

        public ICommand RobotPauseCommand { get; private set; }

        /// <summary>
        /// Parameter the PostRunReportType to open.
        /// </summary>
        public ICommand ShowPostRunReportCommand { get; private set; }

        /// <summary>
        /// Parameter true: the UV program's checklist, which starts it; false: stops it.
        /// </summary>
        public ICommand UVProgramCommand { get; private set; }

        public ICommand ServiceTabVisibilityCommand { get; private set; }

        public ICommand DevelopmentTabVisibilityCommand { get; private set; }

        public ICommand CalibrationCommand { get; private set; }

        public ICommand PipettingHeadDatesCommand { get; private set; }

        public ICommand PumpParametersCommand { get; private set; }

        public ICommand MainboardSerialNumberCommand { get; private set; }

        public ICommand PumpWarmupCommand { get; private set; }

        public ICommand RobotMovementCommand { get; private set; }

        public ICommand WellCharacteristicCommand { get; private set; }

        public ICommand ContinuousProjectRunStartCommand { get; private set; }

        public ICommand ContinuousProjectRunPauseCommand { get; private set; }

        public ICommand ContinuousProjectRunStopCommand { get; private set; }

        public string ProductName
        {
            get { return ApplicationInfo.ProductName; }
        }

        public string SoftwareVersion
        {
            get { return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }

        public string PlateRepositoryVersion
        {
            get { return ApplicationContext.Context().GetInstance<IPlateRepository>().CurrentVersion; }
        }

        public IEnumerable<ImportFilterMenuViewModel> SampleImportFilters
        {
            get { return ApplicationContext.Context().GetInstance<ImportFilterRegistry>().ImportFilters.Select(filter => new ImportFilterMenuViewModel(filter)).ToList(); }
        }

        public IEnumerable<IExportFilter> ReactionExportFilters
        {
            get { return ApplicationContext.Context().GetInstance<ExportFilterRegistry>().ExportFilters; }
        }

        public IEnumerable<string> MostRecentlyUsed
        {
            get { return _applicationController.MostRecentlyUsed.ToList(); }
        }

        /// <summary>
        /// The plates of the plate repository, of every category.
        /// </summary>
        public IEnumerable<WrapperViewModels.PlateViewModelWrapper> Plates
        {
            get
            {
                var repository = ApplicationContext.Context().GetInstance<IPlateRepository>();
                return Enum.GetValues(typeof(PlateCategory)).Cast<PlateCategory>().SelectMany(repository.GetPlatesForCategory)
                    .Select(plate => new WrapperViewModels.PlateViewModelWrapper(plate, Dispatcher.CurrentDispatcher)).ToList();
            }
        }

        /// <summary>
        /// The functional areas the selected positions may be given (standards, dilutions and
        /// normalizations have entries of their own on the deck).
        /// </summary>
        public IEnumerable<MenuItemViewModel> FunctionalAreas
        {
            get
            {
                return _applicationController.GetCurrentProject().AllExistingFunctionalAreas
                    .Where(area => !(area is StandardArea || area is DilutionArea || area is NormalizationArea))
                    .Select(area => new MenuItemViewModel(area) { Command = _functionalAreaCommand, CommandParameter = area }).ToList();
            }
        }

        public IEnumerable<TipPlate> TipRacks
        {
            get { return _applicationController.GetCurrentProject().Robot.BasePlate.Plates.OfType<TipPlate>().ToList(); }
        }

        public bool IsShowPlateIdChecked
        {
            get { return _applicationController.IsShowPlateIdChecked; }
            set { _applicationController.IsShowPlateIdChecked = value; }
        }

        public bool IsContinuousWarningSoundEnabled
        {
            get { return _applicationController.IsContinuousWarningSoundEnabled; }
            set { _applicationController.IsContinuousWarningSoundEnabled = value; }
        }

        public bool ShouldUseGraphicCardAcceleration
        {
            get { return _applicationController.ShouldUseGraphicCardAcceleration; }
        }

        /// <summary>
        /// The languages of the translation files (0: the program's own texts). The choice is the
        /// current language and is stored where App reads it at start.
        /// </summary>
        public IEnumerable<int> Languages
        {
            get { return new[] { 0 }.Union(TextManager.GetInstance().LanguageIDs).ToList(); }
        }

        public int LanguageID
        {
            get { return TextManager.GetInstance().CurrentLanguageID; }
            set
            {
                TextManager.GetInstance().CurrentLanguageID = value;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + @"\Settings"))
                {
                    key.SetValue("LanguageID", value, RegistryValueKind.DWord);
                }
                RaisePropertyChanged("LanguageID");
            }
        }

        // The project's settings, each change one undoable step.
        public bool IsMultidispensing
        {
            get { return CurrentProject.IsMultidispensing; }
            set { UpdateProject(project => project.IsMultidispensing = value); }
        }

        public bool ShouldUseLevelsensingForDefinedWells
        {
            get { return CurrentProject.ShouldUseLevelsensingForDefinedWells; }
            set { UpdateProject(project => project.ShouldUseLevelsensingForDefinedWells = value); }
        }

        public bool ShouldForceTipChange
        {
            get { return CurrentProject.ShouldForceTipChange; }
            set { UpdateProject(project => project.ShouldForceTipChange = value); }
        }

        public bool IsHepaFilterActivated
        {
            get { return CurrentProject.IsHepaFilterActivated; }
            set { UpdateProject(project => project.IsHepaFilterActivated = value); }
        }

        public int LevelSensingNTimes
        {
            get { return CurrentProject.LevelSensingNTimes; }
            set { UpdateProject(project => project.LevelSensingNTimes = value); }
        }

        public int UVProgramDuration
        {
            get { return CurrentProject.Robot.UVProgramDuration; }
            set { UpdateProject(project => project.Robot.UVProgramDuration = value); }
        }

        // The commands on the deck drawing are made when first asked for, once the deck exists.
        public ICommand PlateSelectedCommand
        {
            get { return _plateSelectedCommand ?? (_plateSelectedCommand = new PlateSelectedApplicationCommand(_applicationController)); }
        }

        public ICommand ZoomFitScreenCommand
        {
            get { return _zoomFitScreenCommand ?? (_zoomFitScreenCommand = new ZoomFitScreenApplicationCommand(_applicationController)); }
        }

        public ICommand ZoomInCommand
        {
            get { return _zoomInCommand ?? (_zoomInCommand = new ZoomInApplicationCommand(_applicationController)); }
        }

        public ICommand ZoomOutCommand
        {
            get { return _zoomOutCommand ?? (_zoomOutCommand = new ZoomOutApplicationCommand(_applicationController)); }
        }

        public Visibility ServiceTabVisibility
        {
            get { return _serviceTabVisibility; }
            set
            {
                _serviceTabVisibility = value;
                RaisePropertyChanged("ServiceTabVisibility");
            }
        }

        public Visibility DevelopmentTabVisibility
        {
            get { return _developmentTabVisibility; }
            set
            {
                _developmentTabVisibility = value;
                RaisePropertyChanged("DevelopmentTabVisibility");
            }
        }

        /// <summary>
        /// The move mode of the deck, as the controller keeps it.
        /// </summary>
        public bool IsMoveObjectsToggleButtonChecked
        {
            get { return _applicationController.IsMoveObjectsToggleButtonChecked; }
            set
            {
                _applicationController.IsMoveObjectsToggleButtonChecked = value;
                RaisePropertyChanged("IsMoveObjectsToggleButtonChecked");
            }
        }

        /// <summary>
        /// A plate may be chosen from the ribbon to be added while the project may be edited and
        /// the deck is not in move mode.
        /// </summary>
        public bool CanUserSelectPlate
        {
            get { return IsProjectEditable && !IsMoveObjectsToggleButtonChecked; }
        }

        /// <summary>
        /// Functional areas may be given while the project may be edited and the deck is neither in
        /// move mode nor adding a plate.
        /// </summary>
        public bool CanUseFunctionalAreaDropDown
        {
            get { return CanUserSelectPlate && _applicationController.SelectedPlateFromRibbonMenu == null; }
        }

        public string WellCharacteristicCheckRetryCount
        {
            get { return _wellCharacteristicCheckRetryCount; }
            set
            {
                _wellCharacteristicCheckRetryCount = value;
                RaisePropertyChanged("WellCharacteristicCheckRetryCount");
            }
        }

        public bool ShouldKeepTipAttachedDuringCharacteristicCheck
        {
            get { return _shouldKeepTipAttachedDuringCharacteristicCheck; }
            set
            {
                _shouldKeepTipAttachedDuringCharacteristicCheck = value;
                RaisePropertyChanged("ShouldKeepTipAttachedDuringCharacteristicCheck");
            }
        }

        /// <summary>
        /// The two projects of a continuous run, run one after the other.
        /// </summary>
        public Project ContinuousProjectRunProject1 { get; set; }

        public Project ContinuousProjectRunProject2 { get; set; }

        /// <summary>
        /// The files of the two projects, chosen from the recently used projects; each is read when chosen.
        /// </summary>
        public string ContinuousProjectRunProjectFile1
        {
            get { return ContinuousProjectRunProject1 == null ? null : ContinuousProjectRunProject1.ProjectLocation; }
            set { ContinuousProjectRunProject1 = LoadContinuousProjectRunProject(value); }
        }

        public string ContinuousProjectRunProjectFile2
        {
            get { return ContinuousProjectRunProject2 == null ? null : ContinuousProjectRunProject2.ProjectLocation; }
            set { ContinuousProjectRunProject2 = LoadContinuousProjectRunProject(value); }
        }

        private static Project LoadContinuousProjectRunProject(string location)
        {
            if (location == null)
                return null;
            Project project = ApplicationContext.Context().GetInstance<IProjectService>().LoadProject(location);
            project.ProjectLocation = location;
            return project;
        }

        /// <summary>
        /// The tip rack the run takes tips from, and the one the used tips are put back into.
        /// </summary>
        public TipPlate ContinuousProjectRunSelectedSourceTipRack
        {
            get { return _continuousProjectRunSelectedSourceTipRack; }
            set
            {
                _continuousProjectRunSelectedSourceTipRack = value;
                RaisePropertyChanged("ContinuousProjectRunSelectedSourceTipRack");
            }
        }

        public TipPlate ContinuousProjectRunSelectedTargetTipRack
        {
            get { return _continuousProjectRunSelectedTargetTipRack; }
            set
            {
                _continuousProjectRunSelectedTargetTipRack = value;
                RaisePropertyChanged("ContinuousProjectRunSelectedTargetTipRack");
            }
        }

        private Project CurrentProject
        {
            get { return _applicationController.GetCurrentProject(); }
        }

        private void UpdateProject(Action<Project> change)
        {
            CUndoManager.GetInstance().Execute(new ProjectUpdateSettingsUCmd(DetailPaneViewModel.Edit(CurrentProject, change), CurrentProject, _applicationController));
        }

        /// <summary>
        /// Opens the post-run report saved in the current project's file, as the pre-run report is
        /// opened: written to the temporary folder and shown by the program registered for PDF files.
        /// </summary>
        private void ShowPostRunReport(object reportType)
        {
            string location = CurrentProject.ProjectLocation;
            var projectService = ApplicationContext.Context().GetInstance<IProjectService>();
            if (string.IsNullOrEmpty(location) || !projectService.HasPdfPostRunReport(location))
                return;
            string folder = Path.Combine(Path.GetTempPath(), BrandingService.Branding.ProductName, "PostRunReport");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Path.GetFileNameWithoutExtension(location) + "_" + reportType + ".pdf");
            File.WriteAllBytes(file, projectService.GetPdfPostRunReportBytes(location, (PostRunReportType)reportType));
            if (!ApplicationContext.Context().ItestMode)
                Process.Start(file);
        }

        private bool IsProjectEditable
        {
            get
            {
                Project project = _applicationController.GetCurrentProject();
                return _applicationController.IsEnabledForCurrentRobotState && (project == null || !project.IsPasswordProtected);
            }
        }

        /// <summary>
        /// Loads the next project of the continuous run and starts it on the robot; after the second
        /// project the run ends. On a fresh start the robot first moves to its reference position.
        /// </summary>
        public void LoadNextContinuousProjectAndExecuteIt(bool useHome)
        {
            ApplicationContext context = ApplicationContext.Context();
            var controller = context.GetInstance<Misc.RobotExecutionControllerViewModel>();
            if (_continuousProjectRunIndex >= 2)
            {
                _continuousProjectRunIndex = 0;
                _applicationController.IsContinuousProjectRun = false;
                controller.ControllerState = Misc.RobotExecutionControllerViewModel.RobotControllerState.Idle;
                return;
            }

            Project next = _continuousProjectRunIndex == 0 ? ContinuousProjectRunProject1 : ContinuousProjectRunProject2;
            _continuousProjectRunIndex++;
            _applicationController.IsContinuousProjectRun = true;
            controller.ControllerState = Misc.RobotExecutionControllerViewModel.RobotControllerState.ExecutingContinuousProjectRun;
            _applicationController.LoadProject(next.ProjectLocation);

            var robotApi = context.CompositionContainer.GetExportedValue<IRobotAPI>();
            if (useHome && robotApi.IsConnected)
            {
                robotApi.MoveToReference();
            }
            new RobotStartAppCmd(_applicationController).Execute(null);
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises a change of every property, so that the bindings read the model again.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(string.Empty);
        }

        public void OnWindowLoading()
        {
            RaiseAllPropertiesChanged();
        }

        public void OnWindowClosing()
        {
            _applicationController.IsContinuousProjectRun = false;
        }
    }
}
