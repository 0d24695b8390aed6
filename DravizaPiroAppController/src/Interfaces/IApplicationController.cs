using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using Draviza.Piro.AppController.MessageDialogInfos;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Interfaces
{
    /// <summary>
    /// The application controller: holds the current project and what the user has selected,
    /// marked and highlighted, tells the rest of the program about data and status changes through
    /// its events, and asks the user interface for message dialogs and sounds through the commands
    /// the user interface registers in its command slots.
    /// </summary>
    public partial interface IApplicationController
    {
        #region project

        Project GetCurrentProject();

        /// <summary>Replaces the current project by a new, empty one.</summary>
        void NewProject();

        /// <summary>Replaces the current project by the default project saved in the application data folder.</summary>
        void NewDefaultProject();

        /// <summary>Replaces the current project by the one stored at projectLocation.</summary>
        void LoadProject(string projectLocation);

        /// <summary>True when the project has changes that are not saved.</summary>
        bool HasChanged { get; set; }

        /// <summary>True once the user has been told that the project has unsaved changes.</summary>
        bool HasChangedMessageSeen { get; set; }

        /// <summary>Name under which the current project is shown (its file name once saved).</summary>
        string AppTitle { get; set; }

        /// <summary>Puts a project file at the top of the list of recently used files.</summary>
        void AddMostRecentlyUsed(string fileName);

        /// <summary>The recently used project files, newest first.</summary>
        IEnumerable<string> MostRecentlyUsed { get; }

        /// <summary>Undoes the last undoable command.</summary>
        void ExecuteUndo();

        #endregion

        #region notifications

        event NotifyDataChangedEventHandler NotifyDataChangedEvent;

        event EventHandler<NotifyStatusEventArgs> NotifyStatusEvent;

        event EventHandler<NotifyProgressEventArgs> NotifyProgressEvent;

        /// <summary>
        /// Reports a change with no data object. With shouldNotifyParent the change is also
        /// reported to the project, which then counts as changed.
        /// </summary>
        void NotifyDataChanged(DataChangedEvents eventName, bool shouldNotifyParent = true);

        /// <summary>Reports a change of one data object.</summary>
        void NotifyDataChanged(DataChangedEvents eventName, object dataObject, object sender = null, bool shouldNotifyParent = true);

        /// <summary>Reports the elements that were added and removed; either list may be null.</summary>
        void NotifyDataChanged(DataChangedEvents eventName, DataChangedHint hint, IEnumerable<object> addedElements, IEnumerable<object> removedElements, object sender, bool shouldNotifyParent = true);

        void NotifyStatus(StatusNotification statusNotification, StatusNotificationObjectBase statusNotificationObject = null);

        /// <summary>The status message sent last.</summary>
        StatusNotification LastSentStatusNotification { get; }

        #endregion

        #region selection, marking, highlighting

        ReadOnlyCollection<ModelBase> SelectedItems { get; }

        void AddSelectedItem(ModelBase item);

        void RemoveSelectedItem(ModelBase item);

        void ClearSelectedItems();

        void SetSelectedItems(IEnumerable<ModelBase> items);

        /// <summary>Puts newItem in the place of oldItem in the selection.</summary>
        void ReplaceSelectedItem(ModelBase newItem, ModelBase oldItem);

        void ActionSelectItem(ModelBase item, bool isMultipleSelect, object sender);

        void ActionSelectItem(IEnumerable<ModelBase> items, bool isMultipleSelect, object sender);

        void ActionSelectAndDeselectItems(List<ModelBase> itemsToSelect, List<ModelBase> itemsToDeselect, bool isMultipleSelect, object sender);

        void ActionSelectTransport(IEnumerable<FluidTransport> transports, object sender);

        void ActionHighlightItems(List<ModelBase> items);

        void ActionDeselectAllItems(object sender);

        void ActionSelectPositionRange(ModelBase first, ModelBase last, bool isMultipleSelect, object sender);

        void ActionHighlightItemWithoutUndo(ModelBase item);

        void AddPlate(Plate plate, Arrestor arrestor);

        void DeleteItems();

        void AddSelectedPositionsToFunctionalArea(FunctionalArea functionalArea);

        void CreateFixedReactionDirect(Position position, ReadOnlyCollection<ModelBase> sources, bool isManualOrientation);

        void ActionAddItemsToTargetItem(ReadOnlyCollection<ModelBase> sources, Position target);

        /// <summary>The positions of the selected items.</summary>
        IEnumerable<Position> SelectedItemsToPositions { get; }

        /// <summary>The positions of the given items.</summary>
        IEnumerable<Position> ObjectsToPositions(IEnumerable<ModelBase> items);

        IList<ModelBase> MarkedItems { get; }

        void AddMarkedItem(ModelBase item);

        void RemoveMarkedItem(ModelBase item);

        void ClearMarkedItems();

        void SetMarkedItems(IEnumerable<ModelBase> items);

        /// <summary>Marks the sources and targets of the selected transports.</summary>
        void EvaluateMarkedItems();

        IList<ModelBase> HighlightedItems { get; }

        void AddHighlightedItem(ModelBase item);

        void RemoveHighlightedItem(ModelBase item);

        void ClearHighlightedItems();

        IList<FluidTransport> SelectedTransports { get; }

        void AddSelectedTransport(FluidTransport transport);

        void ClearSelectedTransports();

        IList<TransportCommandBase> SelectedTransportCommands { get; }

        void AddSelectedTransportCommand(TransportCommandBase transportCommand);

        void ClearSelectedTransportCommands();

        ModelBase SelectedNodeFromNavigationTree { get; set; }

        Plate SelectedPlateFromRibbonMenu { get; set; }

        /// <summary>True while a plate chosen in the ribbon waits to be put on the deck.</summary>
        bool IsRibbonPlateSelected { get; }

        #endregion

        #region message dialogs and sounds

        void ShowErrorMessageDialog(string message, Exception exception);

        void ShowWarningMessageDialog(string message, bool noCancelButton = false);

        void ShowInfoMessageDialog(string message);

        /// <summary>Shows the dialog; the clicked button is written back into info.ButtonClicked.</summary>
        void ShowWarningMessageDialogWithTwoButtons(WarningMessageDialogWithTwoButtonsInfo info);

        /// <summary>Plays the sound file of that name (without extension).</summary>
        void PlaySound(string soundName);

        /// <summary>Command slot filled by the user interface: shows an ErrorMessageDialogInfo.</summary>
        ICommand ShowErrorMessageDialogCommand { get; set; }

        /// <summary>Command slot filled by the user interface: shows a WarningMessageDialogInfo.</summary>
        ICommand ShowWarningMessageDialogCommand { get; set; }

        /// <summary>Command slot filled by the user interface: shows an information text.</summary>
        ICommand ShowInfoMessageDialogCommand { get; set; }

        /// <summary>Command slot filled by the user interface: shows a WarningMessageDialogWithTwoButtonsInfo.</summary>
        ICommand ShowWarningMessageDialogWithTwoButtonsCommand { get; set; }

        /// <summary>Command slot filled by the user interface: plays a sound given by name.</summary>
        ICommand PlaySoundCommand { get; set; }

        #endregion

        #region robot

        RobotState RobotState { get; set; }

        RobotParam RobotParam { get; }

        /// <summary>True when the robot state lets the user edit the project.</summary>
        bool IsEnabledForCurrentRobotState { get; }

        bool IsContinuousProjectRun { get; set; }

        bool IsShowingRobotStartPopUp { get; set; }

        bool ShouldDoLevelsensing { get; set; }

        bool IsContinuousWarningSoundEnabled { get; set; }

        bool IsTipAdjustmentEnabled { get; set; }

        bool IsCheckPumpExpirationDatesEnabled { get; set; }

        bool ShouldOptimizePath { get; set; }

        #endregion

        #region user interface state

        Dispatcher Dispatcher { get; }

        /// <summary>Makes the user interface ask all commands again whether they can execute.</summary>
        void InvalidateRequerySuggested();

        bool IsCtrlPressed { get; }

        bool IsShiftPressed { get; }

        bool IsCtrlAltPressed { get; }

        bool IsMoveObjectsToggleButtonChecked { get; set; }

        bool IsInFluidTranportMode { get; set; }

        bool IsShowTransportsChecked { get; set; }

        bool IsShowPlateIdChecked { get; set; }

        bool ShouldUseGraphicCardAcceleration { get; set; }

        /// <summary>True while the controller raises NotifyDataChangedEvent.</summary>
        bool IsRaisingEvent { get; }

        bool ErrorHappened { get; set; }

        bool IsShuttingDown { get; set; }

        #endregion
    }
}
