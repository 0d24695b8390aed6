using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Helpers
{
    /// <summary>
    /// Keeps a snapshot of what the application controller has selected, marked and highlighted
    /// (items, transports and transport commands), so an undoable command can put it back.
    /// </summary>
    public class SelectedElementsHelper
    {
        private readonly IApplicationController _applicationController;

        private List<ModelBase> _storedSelectedItems = new List<ModelBase>();
        private List<ModelBase> _storedMarkedItems = new List<ModelBase>();
        private List<ModelBase> _storedHighlightedItems = new List<ModelBase>();
        private List<FluidTransport> _storedSelectedTransports = new List<FluidTransport>();
        private List<TransportCommandBase> _storedSelectedTransportCommands = new List<TransportCommandBase>();

        public SelectedElementsHelper(IApplicationController applicationController)
        {
            _applicationController = applicationController;
        }

        /// <summary>
        /// The items the controller has selected now (a copy).
        /// </summary>
        public List<ModelBase> SelectedItems
        {
            get { return _applicationController.SelectedItems.ToList(); }
        }

        /// <summary>
        /// Takes a snapshot of the current selection, marking and highlighting; a later call
        /// replaces the earlier snapshot.
        /// </summary>
        public void StoreSelectedElements()
        {
            _storedSelectedItems = _applicationController.SelectedItems.ToList();
            _storedMarkedItems = _applicationController.MarkedItems.ToList();
            _storedHighlightedItems = _applicationController.HighlightedItems.ToList();
            _storedSelectedTransports = _applicationController.SelectedTransports.ToList();
            _storedSelectedTransportCommands = _applicationController.SelectedTransportCommands.ToList();
        }

        /// <summary>
        /// Puts the snapshot taken by StoreSelectedElements back into the controller.
        /// </summary>
        public void RestoreSelectedElements()
        {
            _applicationController.SetSelectedItems(_storedSelectedItems);
            _applicationController.SetMarkedItems(_storedMarkedItems);

            _applicationController.ClearHighlightedItems();
            foreach (ModelBase item in _storedHighlightedItems)
            {
                _applicationController.AddHighlightedItem(item);
            }

            _applicationController.ClearSelectedTransports();
            foreach (FluidTransport transport in _storedSelectedTransports)
            {
                _applicationController.AddSelectedTransport(transport);
            }

            _applicationController.ClearSelectedTransportCommands();
            foreach (TransportCommandBase transportCommand in _storedSelectedTransportCommands)
            {
                _applicationController.AddSelectedTransportCommand(transportCommand);
            }
        }

        /// <summary>
        /// Clears the controller's selected items, marked items, selected transports and selected
        /// transport commands; the snapshot is kept.
        /// </summary>
        public void ClearSelectedElements()
        {
            _applicationController.ClearSelectedItems();
            _applicationController.ClearMarkedItems();
            _applicationController.ClearSelectedTransports();
            _applicationController.ClearSelectedTransportCommands();
        }
    }
}
