using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.Views;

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

        [ImportingConstructor]
        public MainWindowViewModel(IMainWindowView view, IApplicationController applicationController, AppController.Clipboard.Clipboard clipboard)
            : base(view)
        {
            _applicationController = applicationController;
            CutCommand = new ApplicationCommands.Clipboard.CutToClipboardAppCmd(applicationController);
            CopyCommand = new ApplicationCommands.Clipboard.CopyToClipboardAppCmd(applicationController);
            PasteCommand = new ApplicationCommands.Clipboard.PasteFromClipboardAppCmd(applicationController, clipboard);
            DeleteCommand = new DeleteButtonAppCmd(applicationController);
            ShowTransportsCommand = new ShowTransportsApplicationCommand(applicationController);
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

        public ICommand ShowTransportsCommand { get; private set; }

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
