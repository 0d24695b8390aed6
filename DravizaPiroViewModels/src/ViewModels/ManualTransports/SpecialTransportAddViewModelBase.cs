using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels.ManualTransports
{
    /// <summary>
    /// The inner view model of a kind of special transport in the add dialog: it makes the special
    /// transport from its values and puts it into the project's manually sorted transport list.
    /// </summary>
    public abstract class SpecialTransportAddViewModelBase<TView> : ViewModel<TView>, ISpecialTransportAddAction where TView : IView
    {
        protected readonly IApplicationController _applicationController;

        protected SpecialTransportAddViewModelBase(TView view, IApplicationController appCtrl)
            : base(view)
        {
            _applicationController = appCtrl;
        }

        public DetailTransportsListItemViewModel SelectedFluidTransportViewModel { get; set; }

        public abstract Boolean CanAdd { get; }

        public Boolean CanSave
        {
            get { return CanAdd && SelectedFluidTransportViewModel != null && SelectedFluidTransportViewModel.IsSpecialFluidTransportCommand; }
        }

        /// <summary>
        /// A new special transport with the values the user gave.
        /// </summary>
        protected abstract FluidTransportCommandBase CreateTransport();

        /// <summary>
        /// Inserts the special transport before the given one (at the end without one). A list that
        /// is not sorted manually yet is first made so from the current order.
        /// </summary>
        public void AddToManualTransportList(DetailTransportsListItemViewModel selectedTransportViewModel)
        {
            Project project = _applicationController.GetCurrentProject();
            if (!project.IsTransportListManuallySorted)
            {
                new TransportsSortManuallyChangeUCmd(_applicationController, true) { ShouldNotify = false }.Execute();
            }
            Put(project, selectedTransportViewModel, false);
        }

        /// <summary>
        /// Replaces the given special transport by one with the values the user gave.
        /// </summary>
        public void SaveModifiedValues(DetailTransportsListItemViewModel selectedTransportViewModel)
        {
            if (!CanSave)
            {
                throw new InvalidOperationException("Only a special transport can be changed.");
            }
            Put(_applicationController.GetCurrentProject(), selectedTransportViewModel, true);
        }

        private void Put(Project project, DetailTransportsListItemViewModel selectedTransportViewModel, bool shouldReplace)
        {
            FluidTransportCommandBase transport = CreateTransport();
            List<FluidTransport> transports = project.ManualFluidTransportRepository.FluidTransports.ToList();
            int index = selectedTransportViewModel == null ? -1 : transports.IndexOf(selectedTransportViewModel.Transport);
            if (shouldReplace)
            {
                transports[index] = transport;
            }
            else
            {
                transports.Insert(index < 0 ? transports.Count : index, transport);
            }
            project.ManualFluidTransportRepository.Init(transports);

            _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AddRemove,
                                                     new object[] { transport }, null, this);
        }
    }
}
