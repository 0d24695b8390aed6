/*
 * Holds the application's shared state: the current project, its title and change flag, the
 * recent-file list, the selection, marking and highlight lists, robot state and several user
 * interface toggles. After MEF imports the project service, OnImportsSatisfied subscribes to the
 * undo manager and opens a new project. Every project switch goes through SetProject, which clears
 * the per-project state and then announces the new model. Data-change notifications go through
 * RaiseDataChanged, which decides whether the project now counts as changed before passing the
 * event to listeners. Dialogs and sounds go through command slots that the user interface fills,
 * and they are run on the thread whose dispatcher the constructor captured.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;

namespace Draviza.Piro.AppController
{
    /// <summary>
    /// The program's application controller (see IApplicationController). The user interface
    /// fills the command slots for message dialogs and sounds; until it has, a message is only
    /// written to the log and a question cannot be asked.
    /// </summary>
    [Export(typeof(IApplicationController))]
    public partial class ApplicationController : IApplicationController, IPartImportsSatisfiedNotification
    {
        #region fields

        /// <summary>
        /// Used as the window title when the project comes from the default project file rather
        /// than from a file the user chose.
        /// </summary>
        private const string DefaultProjectTitle = "Default Project";

        /// <summary>
        /// The events that change the project itself; the others (selection, validation,
        /// refreshes, options) leave it as it was saved.
        /// </summary>
        private static readonly DataChangedEvents[] ProjectChangingEvents =
        {
            DataChangedEvents.DataChanged,
            DataChangedEvents.DataNew,
            DataChangedEvents.Modified,
            DataChangedEvents.CurrentProjectChanged,
            DataChangedEvents.ProjectSettingsChanged,
            DataChangedEvents.ChangedOrderdFluidTransports,
            DataChangedEvents.OnDataStructureChanged,
            DataChangedEvents.DETAIL_COMPONENT_CHANGED,
            DataChangedEvents.WellAssignedToMix,
            DataChangedEvents.LightweightDataChanged
        };

        // A field import, not a constructor one: the project service's XML service imports this
        // controller, and MEF can close that cycle only through non-constructor imports.
        [Import]
        private IProjectService _projectService;
        /// <summary>
        /// Captured once in the constructor; both ExecuteOnUserInterface and
        /// InvalidateRequerySuggested compare the calling thread against it.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly Logger _logger;

        /// <summary>
        /// Null until OnImportsSatisfied runs, so ShouldDoLevelsensing cannot be used before
        /// composition has finished.
        /// </summary>
        private Project _currentProject;
        private string _appTitle;

        /// <summary>
        /// The five lists below hold per-project user interface state, and SetProject empties all
        /// of them; _mostRecentlyUsed is not emptied and survives project switches.
        /// </summary>
        private readonly List<ModelBase> _selectedItems = new List<ModelBase>();
        private readonly List<ModelBase> _markedItems = new List<ModelBase>();
        private readonly List<ModelBase> _highlightedItems = new List<ModelBase>();
        private readonly List<FluidTransport> _selectedTransports = new List<FluidTransport>();
        private readonly List<TransportCommandBase> _selectedTransportCommands = new List<TransportCommandBase>();
        /// <summary>
        /// Newest entry first; AddMostRecentlyUsed keeps each path in the list only once.
        /// </summary>
        private readonly List<string> _mostRecentlyUsed = new List<string>();

        private readonly RobotParam _robotParam = new RobotParam();
        /// <summary>
        /// Starts as Unplanned, which IsEnabledForCurrentRobotState treats as a state that allows
        /// editing.
        /// </summary>
        private RobotState _robotState = RobotState.Unplanned;

        #endregion

        #region construction

        public ApplicationController()
        {
            _logger = new Logger(this, "ApplicationController");
            // The controller is composed on the user interface thread; its dispatcher is kept so
            // that other threads can reach that thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Starts with a new project once the project service has been imported.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Subscribed before the first SetProject. Any change flag raised while the project is
            // set up is overwritten by the HasChanged = false at the end of SetProject.
            CUndoManager.GetInstance().StateChanged += UndoManagerStateChanged;
            SetProject(_projectService.CreateNewProject(), Branding.ProductName);
        }

        #endregion

        #region project

        public Project GetCurrentProject()
        {
            return _currentProject;
        }

        public void NewProject()
        {
            SetProject(_projectService.CreateNewProject(), Branding.ProductName);
        }

        public void NewDefaultProject()
        {
            // The path is the application data folder plus a file named "DefaultProject" followed
            // by the branding's project file extension. Unlike LoadProject, this does not set
            // ProjectLocation and does not add the path to the recent list.
            string defaultProjectLocation = Path.Combine(Branding.ApplicationDataPath, "DefaultProject" + Branding.ProjectFileType);
            SetProject(_projectService.LoadProject(defaultProjectLocation), DefaultProjectTitle);
        }

        public void LoadProject(string projectLocation)
        {
            Project project = _projectService.LoadProject(projectLocation);
            // The location is set before SetProject so that listeners told about the replaced
            // model already see where the project came from.
            project.ProjectLocation = projectLocation;
            // The title is the file name only; for example, a path ending in "\plans\run1"
            // followed by the extension gives the title "run1" plus the extension.
            SetProject(project, Path.GetFileName(projectLocation));
            // Added after the switch, so the recent-list notification follows the model-replaced
            // notifications.
            AddMostRecentlyUsed(projectLocation);
        }

        /// <summary>
        /// Makes project the current one: the selection and the undo history of the old project
        /// are dropped, the new one counts as unchanged, and listeners are told that the model
        /// was replaced; the transport creation, which rebuilds on data changes, builds its
        /// transports.
        /// </summary>
        private void SetProject(Project project, string title)
        {
            _currentProject = project;
            _selectedItems.Clear();
            _markedItems.Clear();
            _highlightedItems.Clear();
            _selectedTransports.Clear();
            _selectedTransportCommands.Clear();
            // The navigation tree node belongs to the old project, so it is dropped along with the
            // lists.
            SelectedNodeFromNavigationTree = null;
            // The old project's commands must not be undone against the new project.
            CUndoManager.GetInstance().Clear();
            AppTitle = title;
            // Two events announce the replacement, Application and LightweightDataChanged, each
            // with the new project as the only added element and with parent notification off.
            NotifyDataChanged(DataChangedEvents.Application, DataChangedHint.ModelReplaced, new object[] { project }, null, this, false);
            NotifyDataChanged(DataChangedEvents.LightweightDataChanged, DataChangedHint.ModelReplaced, new object[] { project }, null, this, false);
            // This comes last on purpose: setting the title and the listeners' reactions to the
            // notifications above may set HasChanged, and the new project must still start as
            // unchanged.
            HasChanged = false;
            HasChangedMessageSeen = false;
        }

        /// <summary>
        /// Set by RaiseDataChanged and by UndoManagerStateChanged; cleared by SetProject.
        /// </summary>
        public bool HasChanged { get; set; }

        public bool HasChangedMessageSeen { get; set; }

        public string AppTitle
        {
            get { return _appTitle; }
            set
            {
                _appTitle = value;
                // Parent notification is off, so a title change alone does not mark the project as
                // changed, even though DataChanged is one of the project-changing events.
                NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ApplicationTitleChanged, new object[] { value }, null, this, false);
            }
        }

        /// <summary>
        /// The list of recently used project files, newest first, without repeats; an addition is
        /// announced (ProjectFilePathAffected).
        /// </summary>
        public IEnumerable<string> MostRecentlyUsed
        {
            get { return _mostRecentlyUsed.AsReadOnly(); }
        }

        public void AddMostRecentlyUsed(string fileName)
        {
            // Removing first means a repeated path moves to the front instead of appearing twice.
            // For example, ["b", "a"] followed by adding "a" gives ["a", "b"]. Matching uses
            // ordinary string equality, so paths that differ only in case count as different
            // entries.
            _mostRecentlyUsed.Remove(fileName);
            _mostRecentlyUsed.Insert(0, fileName);
            // The list is announced as an Application event, which is not one of
            // ProjectChangingEvents, so it never marks the project as changed.
            NotifyDataChanged(DataChangedEvents.Application, DataChangedHint.ProjectFilePathAffected, new object[] { fileName }, null, this, false);
        }

        public void ExecuteUndo()
        {
            // The resulting state change reaches UndoManagerStateChanged, which marks the project
            // as changed.
            CUndoManager.GetInstance().Undo();
        }

        /// <summary>
        /// Executing, undoing or redoing a command changes the project; clearing the history
        /// (nothing left to undo or redo) does not.
        /// </summary>
        private void UndoManagerStateChanged(object sender, EventArgs e)
        {
            CUndoManager undoManager = CUndoManager.GetInstance();
            // For example, after one executed command UndoPossible is true and HasChanged becomes
            // true; after Clear both checks are false and the flag is left as it was.
            if (undoManager.UndoPossible || undoManager.RedoPossible)
            {
                HasChanged = true;
            }
        }

        #endregion

        #region notifications

        public event NotifyDataChangedEventHandler NotifyDataChangedEvent;

        public event EventHandler<NotifyStatusEventArgs> NotifyStatusEvent;

        public event EventHandler<NotifyProgressEventArgs> NotifyProgressEvent;

        public void NotifyDataChanged(DataChangedEvents eventName, bool shouldNotifyParent = true)
        {
            // With no data object and no sender, listeners receive the controller itself as the
            // sender (see RaiseDataChanged).
            RaiseDataChanged(new DataChangedEventArgs(eventName, null), shouldNotifyParent);
        }

        public void NotifyDataChanged(DataChangedEvents eventName, object dataObject, object sender = null, bool shouldNotifyParent = true)
        {
            RaiseDataChanged(new DataChangedEventArgs(eventName, dataObject) { Sender = sender }, shouldNotifyParent);
        }

        public void NotifyDataChanged(DataChangedEvents eventName, DataChangedHint hint, IEnumerable<object> addedElements, IEnumerable<object> removedElements, object sender, bool shouldNotifyParent = true)
        {
            // The event arguments need both lists; a missing one is an empty one.
            RaiseDataChanged(new DataChangedEventArgs(eventName, hint,
                                                      addedElements ?? Enumerable.Empty<object>(),
                                                      removedElements ?? Enumerable.Empty<object>(),
                                                      sender),
                             shouldNotifyParent);
        }

        private void RaiseDataChanged(DataChangedEventArgs args, bool shouldNotifyParent)
        {
            // Both conditions must hold. A project-changing event raised with shouldNotifyParent
            // false, as SetProject and AddMostRecentlyUsed do, leaves HasChanged untouched, and so
            // does any event not listed, whatever its flag.
            if (shouldNotifyParent && ProjectChangingEvents.Contains(args.EventName))
            {
                HasChanged = true;
            }

            // Copying the handler to a local keeps the null check and the call consistent even if
            // a listener unsubscribes in between.
            NotifyDataChangedEventHandler handler = NotifyDataChangedEvent;
            if (handler == null)
            {
                return;
            }
            // Lets code reached from a listener tell that it runs inside a data-change
            // notification. The finally block resets the flag even when a handler throws, and the
            // exception still reaches the caller.
            IsRaisingEvent = true;
            try
            {
                // A notification raised without an explicit sender is reported as coming from the
                // controller.
                handler(args.Sender ?? this, args);
            }
            finally
            {
                IsRaisingEvent = false;
            }
        }

        public void NotifyStatus(StatusNotification statusNotification, StatusNotificationObjectBase statusNotificationObject = null)
        {
            // Recorded even when nobody listens, so the latest status can be read later.
            LastSentStatusNotification = statusNotification;
            EventHandler<NotifyStatusEventArgs> handler = NotifyStatusEvent;
            if (handler != null)
            {
                handler(this, new NotifyStatusEventArgs(statusNotification, statusNotificationObject));
            }
        }

        public StatusNotification LastSentStatusNotification { get; private set; }

        #endregion

        #region selection, marking, highlighting

        public ReadOnlyCollection<ModelBase> SelectedItems
        {
            get { return _selectedItems.AsReadOnly(); }
        }

        public void AddSelectedItem(ModelBase item)
        {
            // Null items and items already selected (by Equals) are ignored, so the selection
            // holds each item once.
            if (item != null && !_selectedItems.Contains(item))
            {
                _selectedItems.Add(item);
            }
        }

        public void RemoveSelectedItem(ModelBase item)
        {
            _selectedItems.Remove(item);
        }

        public void ClearSelectedItems()
        {
            _selectedItems.Clear();
        }

        public void SetSelectedItems(IEnumerable<ModelBase> items)
        {
            // The items are copied first: the caller may pass the selection itself.
            List<ModelBase> newSelection = items == null ? new List<ModelBase>() : items.ToList();
            // Because the new selection is added through AddSelectedItem, any nulls and repeats in
            // the input are dropped; a null argument empties the selection.
            _selectedItems.Clear();
            foreach (ModelBase item in newSelection)
            {
                AddSelectedItem(item);
            }
        }

        public void ReplaceSelectedItem(ModelBase newItem, ModelBase oldItem)
        {
            int index = _selectedItems.IndexOf(oldItem);
            // Nothing happens when oldItem is not selected.
            if (index < 0)
            {
                return;
            }
            // If newItem is already selected, the old slot is removed so newItem stays once, at
            // its earlier place. For example, [A, B] with B replaced by A gives [A].
            if (_selectedItems.Contains(newItem))
            {
                _selectedItems.RemoveAt(index);
            }
            else
            {
                // Otherwise the item is swapped in place, so the order is kept. For example, [A,
                // B] with A replaced by C gives [C, B].
                _selectedItems[index] = newItem;
            }
        }

        public IEnumerable<Position> SelectedItemsToPositions
        {
            get { return ObjectsToPositions(_selectedItems); }
        }

        /// <summary>
        /// A position stands for itself, an allocation (well, tip) for its position, a content for
        /// the position of its well, and a plate, segment, position group or functional area for
        /// its positions. Each position is given once.
        /// </summary>
        public IEnumerable<Position> ObjectsToPositions(IEnumerable<ModelBase> items)
        {
            List<Position> positions = new List<Position>();
            foreach (ModelBase item in items)
            {
                IEnumerable<Position> itemPositions;
                // The type checks run in this order, and the first match decides which positions
                // an item contributes. A content without a well, and any type not listed,
                // contributes none.
                if (item is Position)
                    itemPositions = new[] { (Position)item };
                else if (item is Allocation)
                    itemPositions = new[] { ((Allocation)item).Position };
                else if (item is Content)
                    itemPositions = ((Content)item).Well == null ? new Position[0] : new[] { ((Content)item).Well.Position };
                else if (item is FunctionalArea)
                    itemPositions = ((FunctionalArea)item).Positions;
                else if (item is PositionGroup)
                    itemPositions = ((PositionGroup)item).Positions;
                else if (item is Segment)
                    itemPositions = ((Segment)item).Positions;
                else if (item is Plate)
                    itemPositions = ((Plate)item).Positions;
                else
                    itemPositions = new Position[0];

                foreach (Position position in itemPositions)
                {
                    // Allocations and groups may yield null positions, which are skipped here; the
                    // Contains check keeps the first occurrence and drops later repeats.
                    if (position != null && !positions.Contains(position))
                    {
                        positions.Add(position);
                    }
                }
            }
            return positions;
        }

        public IList<ModelBase> MarkedItems
        {
            // Unlike SelectedItems, this returns the live list, so callers can change it directly
            // without the null and repeat checks in AddMarkedItem.
            get { return _markedItems; }
        }

        public void AddMarkedItem(ModelBase item)
        {
            if (item != null && !_markedItems.Contains(item))
            {
                _markedItems.Add(item);
            }
        }

        public void RemoveMarkedItem(ModelBase item)
        {
            _markedItems.Remove(item);
        }

        public void ClearMarkedItems()
        {
            _markedItems.Clear();
        }

        public void SetMarkedItems(IEnumerable<ModelBase> items)
        {
            List<ModelBase> newMarking = items == null ? new List<ModelBase>() : items.ToList();
            _markedItems.Clear();
            foreach (ModelBase item in newMarking)
            {
                AddMarkedItem(item);
            }
        }

        public void EvaluateMarkedItems()
        {
            // The marking is rebuilt from scratch: the source and target of each selected
            // transport. An endpoint shared by two transports is marked once, and an endpoint that
            // is not a ModelBase becomes null and is ignored.
            _markedItems.Clear();
            foreach (FluidTransport transport in _selectedTransports)
            {
                AddMarkedItem(transport.Source as ModelBase);
                AddMarkedItem(transport.Target as ModelBase);
            }
        }

        public IList<ModelBase> HighlightedItems
        {
            get { return _highlightedItems; }
        }

        public void AddHighlightedItem(ModelBase item)
        {
            if (item != null && !_highlightedItems.Contains(item))
            {
                _highlightedItems.Add(item);
            }
        }

        public void RemoveHighlightedItem(ModelBase item)
        {
            _highlightedItems.Remove(item);
        }

        public void ClearHighlightedItems()
        {
            _highlightedItems.Clear();
        }

        public IList<FluidTransport> SelectedTransports
        {
            get { return _selectedTransports; }
        }

        public void AddSelectedTransport(FluidTransport transport)
        {
            if (transport != null && !_selectedTransports.Contains(transport))
            {
                _selectedTransports.Add(transport);
            }
        }

        public void ClearSelectedTransports()
        {
            _selectedTransports.Clear();
        }

        public IList<TransportCommandBase> SelectedTransportCommands
        {
            get { return _selectedTransportCommands; }
        }

        public void AddSelectedTransportCommand(TransportCommandBase transportCommand)
        {
            if (transportCommand != null && !_selectedTransportCommands.Contains(transportCommand))
            {
                _selectedTransportCommands.Add(transportCommand);
            }
        }

        public void ClearSelectedTransportCommands()
        {
            _selectedTransportCommands.Clear();
        }

        public ModelBase SelectedNodeFromNavigationTree { get; set; }

        public Plate SelectedPlateFromRibbonMenu { get; set; }

        public bool IsRibbonPlateSelected
        {
            get { return SelectedPlateFromRibbonMenu != null; }
        }

        #endregion

        #region message dialogs and sounds

        /// <summary>
        /// These slots stay null until the user interface assigns them, and ExecuteOnUserInterface
        /// then does nothing for them.
        /// </summary>
        public ICommand ShowErrorMessageDialogCommand { get; set; }

        public ICommand ShowWarningMessageDialogCommand { get; set; }

        public ICommand ShowInfoMessageDialogCommand { get; set; }

        public ICommand ShowWarningMessageDialogWithTwoButtonsCommand { get; set; }

        public ICommand PlaySoundCommand { get; set; }

        public void ShowErrorMessageDialog(string message, Exception exception)
        {
            // When an exception is given, it is logged with the message, so the log keeps details
            // that the dialog may not show.
            if (exception != null)
                _logger.ErrorException(message, exception);
            else
                _logger.Error(message);
            ExecuteOnUserInterface(ShowErrorMessageDialogCommand, new ErrorMessageDialogInfo(message, exception));
        }

        public void ShowWarningMessageDialog(string message, bool noCancelButton = false)
        {
            _logger.Warning(message);
            ExecuteOnUserInterface(ShowWarningMessageDialogCommand, new WarningMessageDialogInfo(message, noCancelButton));
        }

        public void ShowInfoMessageDialog(string message)
        {
            _logger.Info(message);
            // The info dialog command receives the bare message string rather than an info object
            // like the error and warning dialogs get.
            ExecuteOnUserInterface(ShowInfoMessageDialogCommand, message);
        }

        public void ShowWarningMessageDialogWithTwoButtons(WarningMessageDialogWithTwoButtonsInfo info)
        {
            // The caller reads the answer from info, so without a dialog there is no answer.
            if (ShowWarningMessageDialogWithTwoButtonsCommand == null)
            {
                // Failing here means a caller cannot go on as if the question had been answered.
                throw new InvalidOperationException("No dialog is available to ask: " + info.Message);
            }
            ExecuteOnUserInterface(ShowWarningMessageDialogWithTwoButtonsCommand, info);
        }

        public void PlaySound(string soundName)
        {
            ExecuteOnUserInterface(PlaySoundCommand, soundName);
        }

        /// <summary>
        /// Runs the command on the user interface thread and waits for it, so a dialog has been
        /// closed when this returns. A command slot the user interface has not filled does
        /// nothing (the message is in the log).
        /// </summary>
        private void ExecuteOnUserInterface(ICommand command, object parameter)
        {
            if (command == null)
            {
                return;
            }
            // On the user interface thread the command runs directly. From any other thread,
            // Invoke blocks the caller until the command finishes, and an exception thrown by the
            // command is rethrown to the caller.
            if (_dispatcher.CheckAccess())
            {
                command.Execute(parameter);
            }
            else
            {
                _dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => command.Execute(parameter)));
            }
        }

        #endregion

        #region robot

        public RobotState RobotState
        {
            get { return _robotState; }
            set { _robotState = value; }
        }

        public RobotParam RobotParam
        {
            get { return _robotParam; }
        }

        /// <summary>
        /// The project may be edited only while no run, pause, stop or set-up is in progress.
        /// </summary>
        public bool IsEnabledForCurrentRobotState
        {
            get
            {
                // For example, Unplanned and Closed return true; every other RobotState value
                // returns false.
                switch (_robotState)
                {
                    case RobotState.Unplanned:
                    case RobotState.Closed:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsContinuousProjectRun { get; set; }

        public bool IsShowingRobotStartPopUp { get; set; }

        /// <summary>
        /// The current project's level sensing option (the ribbon's level sensing).
        /// </summary>
        public bool ShouldDoLevelsensing
        {
            // Reads and writes the current project rather than a field here, so the value follows
            // project switches.
            get { return _currentProject.ShouldUseLevelsensingForDefinedWells; }
            set { _currentProject.ShouldUseLevelsensingForDefinedWells = value; }
        }

        public bool IsContinuousWarningSoundEnabled { get; set; }

        public bool IsTipAdjustmentEnabled { get; set; }

        public bool IsCheckPumpExpirationDatesEnabled { get; set; }

        public bool ShouldOptimizePath { get; set; }

        #endregion

        #region user interface state

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public void InvalidateRequerySuggested()
        {
            // The command manager must be told on the user interface thread. From another thread
            // the call is queued with BeginInvoke, so, unlike ExecuteOnUserInterface, the caller
            // does not wait.
            Action invalidate = () => CommandManager.InvalidateRequerySuggested();
            if (_dispatcher.CheckAccess())
                invalidate();
            else
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, invalidate);
        }

        public bool IsCtrlPressed
        {
            // Only the Control bit is tested, so Ctrl+Shift also counts as Ctrl pressed.
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }

        public bool IsShiftPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift; }
        }

        public bool IsCtrlAltPressed
        {
            get
            {
                ModifierKeys ctrlAlt = ModifierKeys.Control | ModifierKeys.Alt;
                // Both bits must be set: Ctrl alone or Alt alone gives false, and Ctrl+Alt+Shift
                // gives true.
                return (Keyboard.Modifiers & ctrlAlt) == ctrlAlt;
            }
        }

        public bool IsMoveObjectsToggleButtonChecked { get; set; }

        public bool IsInFluidTranportMode { get; set; }

        public bool IsShowTransportsChecked { get; set; }

        public bool IsShowPlateIdChecked { get; set; }

        public bool ShouldUseGraphicCardAcceleration { get; set; }

        /// <summary>
        /// True only while RaiseDataChanged is calling listeners; the setter is private so that
        /// only that method changes it.
        /// </summary>
        public bool IsRaisingEvent { get; private set; }

        public bool ErrorHappened { get; set; }

        public bool IsShuttingDown { get; set; }

        #endregion
    }
}
