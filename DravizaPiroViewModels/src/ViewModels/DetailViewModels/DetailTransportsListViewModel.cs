/*
 * Keeps three lists of the current project's run in step with the transport creation service: the
 * robot commands numbered in order, one row per transport, and the manually sorted transports held
 * by the shared DetailTransportsManualSortedListViewModel. A TransportCreationFinished status
 * rebuilds all three from the service's latest commands. Data-change events about moved or
 * selected special transports are passed on as lightweight changes, and Update events refresh
 * ShouldOptimizePath. The controller event handlers are attached in the constructor and removed in
 * Dispose, which must run for the instance to stop receiving them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services.TransportServices;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.Transports;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The project's command list as the transport creation service builds it: the transports in
    /// their order, the robot commands, and the manually sorted transports. The lists follow each
    /// build (TransportCreationFinished); a change of the manual order asks for a new build.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailTransportsListViewModel : ViewModel<IDetailTransportsListView>, ISelectable, IDisposable
    {
        private readonly IApplicationController _applicationController;
        private readonly TransportCreationService _transportCreationService;
        private readonly DetailTransportsManualSortedListViewModel _manualSortedList;
        /// <summary>
        /// Both collections keep their instance for the pane's lifetime; Refresh clears and refills
        /// them.
        /// </summary>
        private readonly ObservableCollection<DetailTransportsListItemViewModel> _transportsList = new ObservableCollection<DetailTransportsListItemViewModel>();
        private readonly ObservableCollection<DetailCommandsListItemViewModel> _commandsList = new ObservableCollection<DetailCommandsListItemViewModel>();

        [ImportingConstructor]
        public DetailTransportsListViewModel(IDetailTransportsListView view, IApplicationController appCtrl,
                                             TransportCreationService transportCreationService,
                                             DetailTransportsManualSortedListViewModel manualSortedList)
            : base(view)
        {
            _applicationController = appCtrl;
            _transportCreationService = transportCreationService;
            _manualSortedList = manualSortedList;

            // The commands act through the application controller, and because MEF creates this
            // instance once (Shared), they are built only once.
            SelectionChangedCommand = new SelectionChangedApplicationCommand(appCtrl);
            ShouldOptimizePathCommand = new ShouldOptimizePathApplicationCommand(appCtrl);
            OpenAddCommandViewCommand = new TransportsOpenAddCommandViewAppCmd(appCtrl);
            MoveUpCommand = new TransportsMoveUpAppCmd(appCtrl);
            RemoveSelectedSpecialTransportsCommand = new TransportsRemoveSelectedSpecialTransportsAppCmd(appCtrl);

            // No Refresh runs here, so the lists stay empty until the next
            // TransportCreationFinished status arrives.
            _applicationController.NotifyStatusEvent += ApplicationControllerNotifyStatusEvent;
            _applicationController.NotifyDataChangedEvent += ApplicationControllerNotifyDataChangedEvent;
        }

        public ICommand SelectionChangedCommand { get; private set; }

        public ICommand ShouldOptimizePathCommand { get; private set; }

        public ICommand OpenAddCommandViewCommand { get; private set; }

        public ICommand MoveUpCommand { get; private set; }

        public ICommand RemoveSelectedSpecialTransportsCommand { get; private set; }

        public ObservableCollection<DetailTransportsListItemViewModel> TransportsList
        {
            get { return _transportsList; }
        }

        public ObservableCollection<DetailCommandsListItemViewModel> CommandsList
        {
            get { return _commandsList; }
        }

        public DetailTransportsManualSortedListViewModel ManualSortedList
        {
            get { return _manualSortedList; }
        }

        public bool ShouldOptimizePath
        {
            get { return _applicationController.ShouldOptimizePath; }
        }

        private void ApplicationControllerNotifyStatusEvent(object sender, NotifyStatusEventArgs e)
        {
            if (e.StatusNotification == StatusNotification.TransportCreationFinished)
            {
                Refresh();
            }
        }

        private void ApplicationControllerNotifyDataChangedEvent(object sender, DataChangedEventArgs e)
        {
            // A special transport moved up or removed: the commands are built again in the new order.
            if ((e.EventName == DataChangedEvents.OnDataStructureChanged && e.Hint == DataChangedHint.TransportPositionChanged) ||
                (e.EventName == DataChangedEvents.MultipleEventsOccurred && e.Hint == DataChangedHint.TransportSelected))
            {
                // The event is re-raised as LightweightDataChanged with the same hint and this
                // view model as sender. Because this handler reacts only to
                // OnDataStructureChanged, MultipleEventsOccurred and Update, the re-raised event
                // does not trigger it again.
                _applicationController.NotifyDataChanged(DataChangedEvents.LightweightDataChanged, e.Hint, null, null, this, false);
            }
            else if (e.EventName == DataChangedEvents.Update)
            {
                // Only the bound property is re-read; the lists wait for the next finished build.
                RaisePropertyChanged("ShouldOptimizePath");
            }
        }

        private void Refresh()
        {
            // With no project open nothing is cleared, so the lists keep the rows of the last
            // build.
            Project project = _applicationController.GetCurrentProject();
            if (project == null)
            {
                return;
            }

            // Example: with three commands, the rows are numbered 1, 2 and 3 in the service's
            // order.
            ReadOnlyCollection<TransportCommandBase> commands = _transportCreationService.TransportCommands;
            _commandsList.Clear();
            for (int i = 0; i < commands.Count; i++)
            {
                _commandsList.Add(new DetailCommandsListItemViewModel(commands[i], i + 1));
            }

            // One item per transport, numbered as its commands; the tip disposal and park at the
            // end of the run belong to no transport of the project.
            DetailTransportsListItemViewModel.Refill(_transportsList,
                commands.Where(command => command.FluidTransport is FluidTransportCommandBase ||
                                          (command.FluidTransport != null && command.FluidTransport.Source != null))
                        .GroupBy(command => command.FluidTransport)
                        .Select(group => new DetailTransportsListItemViewModel(group.Key, group.First().TransportNumber)));

            // When the project is not manually sorted, an empty list is passed, which clears the
            // manual pane's rows.
            _manualSortedList.Refresh(project.IsTransportListManuallySorted
                                          ? project.ManualFluidTransportRepository.OnlyValidFluidTransports
                                          : new List<FluidTransport>().AsReadOnly());
        }

        /// <summary>
        /// The undoable command that selects a robot command and marks the content it works on; null
        /// for commands with no such content.
        /// </summary>
        public TransportBaseCommand GetUndoableCommandForTransportCommand(TransportCommandBase command)
        {
            // Each command kind that works on a content maps to its own undoable command, which
            // receives that content and the robot command. A tip disposal has no content and gets
            // only the command. Any other command type returns null, so callers must check the
            // result before executing it.
            if (command is AspirateFluidTCmd)
            {
                return new AspirateFluidTransportCommand(_applicationController, (command as AspirateFluidTCmd).SourceContent, command);
            }
            if (command is PerformMixingTCmd)
            {
                return new MixingTransportCommand(_applicationController, (command as PerformMixingTCmd).ContentToMix, command);
            }
            if (command is DisposeTipTCmd)
            {
                return new DisposeTipTransportCommand(_applicationController, command);
            }
            return null;
        }

        public IEnumerable<Object> SelectedItems()
        {
            // ToList snapshots the selection, so later changes to the list do not alter the
            // result.
            return _transportsList.Where(item => item.IsSelected).ToList();
        }

        public IEnumerable<Object> DeSelectedItems()
        {
            return _transportsList.Where(item => !item.IsSelected).ToList();
        }

        public void Dispose()
        {
            // Unhooks both handlers so the controller no longer holds this instance or calls
            // Refresh on it.
            _applicationController.NotifyStatusEvent -= ApplicationControllerNotifyStatusEvent;
            _applicationController.NotifyDataChangedEvent -= ApplicationControllerNotifyDataChangedEvent;
        }
    }
}
