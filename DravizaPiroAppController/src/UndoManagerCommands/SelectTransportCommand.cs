/*
 * Undoable command that replaces the transport selection with one transport or with a set of
 * transports, and marks the source and target groups or contents of the selected transports. The
 * previous selection is captured in the constructor, but the marked items only when Execute runs.
 * Execute clears selection and marks, adds the new transports and derives marks from them.
 * UndoExecute clears both again and puts back the earlier selection and the saved marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Common.Utils;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class SelectTransportCommand : CUndoableCommand
    {
        private List<FluidTransport> _oldSelectedItems = new List<FluidTransport>();
        private List<FluidTransport> _transportsToSelect;
        private List<ModelBase> _oldMarkedItems;
        private IApplicationController _applicationController;
        private FluidTransport _itemPreviousSelected;
        private FluidTransport _itemToSelect;
        private object _sender;

        /// <summary>
        /// Class constructor with single item setter.
        /// </summary>
        /// <param name="applicationController"></param>
        /// <param name="itemToSelect"></param>
        /// <param name="sender"></param>
        public SelectTransportCommand(IApplicationController applicationController, FluidTransport itemToSelect, object sender)
        {
            _applicationController = applicationController;
            _itemToSelect = itemToSelect;

            // Keeps only the first currently selected transport, or null when nothing is selected,
            // so in the single-item case undo re-selects just this one.
            _itemPreviousSelected = _applicationController.SelectedTransports.Select(items => items).FirstOrDefault();

            _sender = sender;
        }
        /// <summary>
        /// Class constructor with multiple item setter.
        /// </summary>
        /// <param name="applicationController"></param>
        /// <param name="transports"></param>
        /// <param name="sender"></param>
        public SelectTransportCommand(IApplicationController applicationController, IEnumerable<FluidTransport> transports, object sender)
        {
            _applicationController = applicationController;

            // Copies the current selection item by item, while _itemPreviousSelected stays null
            // here, so undo restores this whole list.
            foreach (var item in _applicationController.SelectedTransports)
            {
                _oldSelectedItems.Add(item);
            }

            _transportsToSelect = new List<FluidTransport>(transports);

            _sender = sender;
        }

        public override void Execute()
        {
            // Store selected items befor executing
            _oldMarkedItems = _applicationController.MarkedItems.ToList();
            
            // Selection and marks are both cleared before adding, so afterwards they hold only the
            // new transports and the marks derived from them.
            _applicationController.ClearSelectedTransports();
            _applicationController.ClearMarkedItems();

            // _itemToSelect wins when set, and only the multi-item constructor fills
            // _transportsToSelect.
            if (_itemToSelect != null)
            {
                _applicationController.AddSelectedTransport(_itemToSelect);
            }
            else if (_transportsToSelect != null)
            {
                foreach (var transport in _transportsToSelect)
                {
                    _applicationController.AddSelectedTransport(transport);
                }
            }

            // Wenn keine markierten Verfahren vorhanden sind, d.h. einfach delesktionieren und zurueck
            if (_applicationController.SelectedTransports.Count > 0)
            {
                // Collects each selected transport's Source and Target when it is a PositionGroup
                // or a Content, each object once; other kinds are not marked. Example: two
                // transports sharing one source group and having two different target contents
                // give three objects.
                List<ModelBase> objectsToMark = new List<ModelBase>();

                // gehe alle selektierten verfahren durch
                foreach (FluidTransport item in _applicationController.SelectedTransports)
                {
                    // Quelle der Leerposition
                    if (item.Source is PositionGroup)
                    {
                        if(!objectsToMark.Contains(item.Source as PositionGroup))
                            objectsToMark.Add(item.Source as PositionGroup);
                    }
                    else if (item.Source is Content)
                    {
                        if (!objectsToMark.Contains(item.Source as Content))
                            objectsToMark.Add(item.Source as Content);
                    }
                    // Ziel der Position
                    if (item.Target is PositionGroup)
                    {
                        if (!objectsToMark.Contains(item.Target as PositionGroup))
                            objectsToMark.Add(item.Target as PositionGroup);
                    }
                    else if (item.Target is Content)
                    {
                        if (!objectsToMark.Contains(item.Target as Content))
                            objectsToMark.Add(item.Target as Content);
                    }

                }

                foreach (var modelBase in objectsToMark)
                {
                    if (!_applicationController.MarkedItems.Contains(modelBase))
                    {
                        // A Content is skipped when its well's position, reached by casting Well
                        // to Allocation, is already marked, so a content and its own position are
                        // not both marked.
                        if (!((modelBase is Content && _applicationController.MarkedItems.Contains(((Allocation)(modelBase as Content).Well).Position))))
                        {
                            _applicationController.AddMarkedItem(modelBase);
                        }
                    }
                }
            }

            // With the multi-item constructor _itemToSelect is null, so null is passed as the
            // item.
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _itemToSelect, _sender, shouldNotifyParent: false);
        }

        public override void UndoExecute()
        {
            _applicationController.ClearSelectedTransports();
            _applicationController.ClearMarkedItems();

            // The single previous transport takes precedence, and the list is used only when that
            // is null and the list is non-empty.
            if (_itemPreviousSelected != null)
            {
                _applicationController.AddSelectedTransport(_itemPreviousSelected);
            }
            else if (_oldSelectedItems != null && _oldSelectedItems.Count>0)
            {
                foreach (var transport in _oldSelectedItems)
                {
                    _applicationController.AddSelectedTransport(transport);
                }
            }

            // Restore marked items from before executing
            _applicationController.SetMarkedItems(_oldMarkedItems);
            
            // Passes the previously selected single transport, which is null in the multi-item
            // case.
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.TransportSelectionChanged, _itemPreviousSelected, _sender, shouldNotifyParent: false);
        }
    }
}
