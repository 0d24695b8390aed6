/*
 * Turns a selection change in a detail view into controller selection or highlighting. Execute
 * dispatches on the exact runtime type of the parameter. Reaction and mix views highlight and
 * select the transports of their selected components, sample lists select and deselect samples in
 * one call, and transport lists select transports either directly or through an undo-manager
 * command. The remaining view models fall back to the ISelectable or IHighlightable interfaces,
 * and one matching none of these does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StandardViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class SelectionChangedApplicationCommand : ApplicationCommandBase
    {
        public SelectionChangedApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        { }

        public override void Execute(object parameter)
        {
            // CheckCanExecute is called with the parameter before the null check below returns
            // early.
            CheckCanExecute(parameter);
            if (parameter == null)
                return;

            // Type checks use GetType() equality, so a subclass of any detail view model listed
            // here skips its branch and lands in the general interface-based case at the end.
            if (parameter.GetType() == typeof(DetailReactionViewModel))
            {
                var detailReactionViewModel = parameter as DetailReactionViewModel;
                // The view model highlights its own items before the selection is pushed to the
                // controller.
                detailReactionViewModel.HighlightItems();

                // Only components flagged IsSelected contribute their transport; the query is
                // handed to the controller without being copied into a list.
                IEnumerable<FluidTransport> fluidTransports = detailReactionViewModel.ComponentsList.Where(component => component.IsSelected)
                    .Select(component => component.ReactionComponent);

                _applicationController.ActionSelectTransport(fluidTransports, this);

                // Asks WPF to requery CanExecute of bound commands, since the transport selection
                // just changed.
                CommandManager.InvalidateRequerySuggested();
            }
            else if (parameter.GetType() == typeof(DetailMixViewModel))
            {
                var detailMixViewModel = parameter as DetailMixViewModel;
                detailMixViewModel.HighlightItems();

                IEnumerable<FluidTransport> fluidTransports = detailMixViewModel.ComponentsList.Where(component => component.IsSelected)
                    .Select(component => component.MixComponent);

                _applicationController.ActionSelectTransport(fluidTransports, this);
            }
            else if (parameter.GetType() == typeof(DetailSampleGroupViewModel))
            {
                var detailSampleGroupViewModel = parameter as DetailSampleGroupViewModel;
                detailSampleGroupViewModel.HighlightItems();
            }
            else if (parameter.GetType() == typeof(DetailStandardViewModel))
            {
                var detailStandardViewModel = parameter as DetailStandardViewModel;
                detailStandardViewModel.HighlightItems();
            }
            else if (parameter.GetType() == typeof(DetailStandardGroupViewModel))
            {
                var detailStandardGroupViewModel = parameter as DetailStandardGroupViewModel;
                detailStandardGroupViewModel.HighlightItems();
            }
            else if (parameter.GetType() == typeof(DetailSampleListViewModel))
            {
                var detailSampleListViewModel = parameter as DetailSampleListViewModel;

                // Every sample lands in exactly one of the two lists by its IsSelected flag, so
                // one controller call can apply both selection and deselection.
                IEnumerable<ModelBase> selectedModels = detailSampleListViewModel.SampleList.Where(item => item.IsSelected).Select(item => item.Sample);
                IEnumerable<ModelBase> deSelectedModels = detailSampleListViewModel.SampleList.Where(item => !item.IsSelected).Select(item => item.Sample);

                List<ModelBase> selected = new List<ModelBase>(selectedModels);
                List<ModelBase> deSelected = new List<ModelBase>(deSelectedModels);

                _applicationController.ActionSelectAndDeselectItems(selected, deSelected, false, this);
            } // TransportListViewModel und TransportManualListViewModel mit gleicher Funktionalität
            else if (parameter.GetType() == typeof(DetailTransportsManualSortedListViewModel) || parameter.GetType() == typeof(DetailTransportsListViewModel))
            {
                // Both transport list types are used through ISelectable, so the rest of the
                // branch differs only by which concrete type the parameter is.
                ISelectable selectable;
                if (parameter is DetailTransportsManualSortedListViewModel)
                {
                    selectable = parameter as DetailTransportsManualSortedListViewModel;
                }
                else
                {
                    selectable = parameter as DetailTransportsListViewModel;
                }

                // If the items are not DetailTransportsListItemViewModel objects, the as cast
                // gives null and neither branch below runs.
                IEnumerable<DetailTransportsListItemViewModel> detailTransportsListItemViewModels = selectable.SelectedItems() as IEnumerable<DetailTransportsListItemViewModel>;
                if (detailTransportsListItemViewModels != null && selectable is DetailTransportsListViewModel)
                // Special case: transports transports
                {
                    // select all transports even if this transport is deleted
                    List<FluidTransport> selectedTransports = detailTransportsListItemViewModels.Select(item => item.Transport).ToList();
                    _applicationController.ActionSelectTransport(selectedTransports, this);
                }
                else if (detailTransportsListItemViewModels != null)
                {
                    // For the manually sorted list, the selection goes through
                    // MultiSelectionFluidTransportUCmd in the undo manager instead of a direct
                    // controller call.
                    var selectedItems = detailTransportsListItemViewModels.Select(item => item.Transport).ToList();
                    MultiSelectionFluidTransportUCmd multiSelectionFluidTransportUCmd = new MultiSelectionFluidTransportUCmd(_applicationController, selectedItems);
                    CUndoManager.GetInstance().Execute(multiSelectionFluidTransportUCmd);
                }
            }
            else
            {
                // General case for normal selectable and highlightable lists (e.g. DetailAnalyteSearchListViewModel, ...)
                if (parameter.GetType().GetInterfaces().Contains(typeof(ISelectable)))
                {
                    // SelectedItems and DeSelectedItems are copied into new lists, so the removals
                    // below do not touch the view model's own collections.
                    ISelectable selectable = parameter as ISelectable;

                    // Overwrite Datacontext __NoSelection__ with empty list
                    var selectedItems = new List<ModelBase>(selectable.SelectedItems() as IEnumerable<ModelBase>);
                    var deSelectedItems= new List<ModelBase>(selectable.DeSelectedItems() as IEnumerable<ModelBase>);

                    if (selectedItems.Count > 0 && selectedItems[0] == null)
                    {
                        selectedItems = new List<ModelBase>();
                    }

                    // ReactionContent with PhysicallyOnPlate=false are all parent and cannot be highlighted
                    ReactionContent parent = selectedItems.Where(c => c is ReactionContent && (c as ReactionContent).IsPhysicallyOnPlate == false).Select(c => c as ReactionContent).FirstOrDefault();
                    // Each pass removes the first remaining ReactionContent that is not physically
                    // on a plate, then searches again; for example [A on plate, P1 off, P2 off]
                    // becomes [A, P2] and then [A].
                    while (parent != null)  // there might be multiple parents on the first level...
                    {
                        selectedItems.Remove(parent);
                        parent = selectedItems.Where(c => c is ReactionContent && (c as ReactionContent).IsPhysicallyOnPlate == false).Select(c => c as ReactionContent).FirstOrDefault();
                    }
                        // The selectable itself is passed as sender, unlike the branches above,
                        // which pass this command.
                        _applicationController.ActionSelectAndDeselectItems(selectedItems, deSelectedItems, false, selectable);
                    
                }
                else
                {
                    // Reached only when the parameter does not implement ISelectable, so a type
                    // implementing both interfaces is always handled as selectable.
                    if (parameter.GetType().GetInterfaces().Contains(typeof(IHighlightable)))
                    {
                        IHighlightable highlightable = parameter as IHighlightable;
                        var highlightedItems = new List<ModelBase>(highlightable.HighlightedItems() as IEnumerable<ModelBase>);

                        // As with selections, a list starting with null is treated as having no
                        // highlighted items.
                        if (highlightedItems.Count > 0 && highlightedItems[0] == null)
                        {
                            highlightedItems = new List<ModelBase>();
                        }
                        _applicationController.ActionHighlightItems(highlightedItems);
                    }
                }
            }
        }
    }
}
