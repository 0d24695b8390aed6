using System;
using System.Collections.Generic;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.WrapperViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Handles a plate chosen from the ribbon menu, with a PlateViewModelWrapper as the parameter.
    /// </summary>
    public class PlateSelectedApplicationCommand : ApplicationCommandBase
    {
        public PlateSelectedApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// The parameter should be a type of PlateViewModelWrapper.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                // Ignored while the controller is already raising an event, so the selection
                // notifications below do not re-enter this command.
                if (_applicationController.IsRaisingEvent)
                    return;

                CheckCanExecute(parameter);

                // Parameter is a PlateViewModelWrapper (Datacontext of MenuItems).
                if (parameter == null)
                    return;

                _applicationController.NotifyDataChanged(DataChangedEvents.SelectableItemsChanged, DataChangedHint.PlateFromRibbonSelected, null, null, this, false);

                List<ModelBase> selectedItems = new List<ModelBase>();
                // Arrestors are dropped from the selection, and the selection is only reset when
                // at least one was present.
                bool arrestorSelected = false;
                foreach (ModelBase modelBase in _applicationController.SelectedItems)
                {
                    if (modelBase is Arrestor)
                    {
                        arrestorSelected = true;
                    }
                    else
                    {
                        selectedItems.Add(modelBase);
                    }
                }
                if (arrestorSelected) { _applicationController.ActionSelectItem(selectedItems, false, this); }

                // Plate may be null. The SelectionChanged notification is still raised so the
                // wrapper learns of the choice.
                Plate plate = (parameter as PlateViewModelWrapper).Plate;
                // Raise Event here, because Model can be null and in this case ActionSelectItem wont raise any event and even though the wrapper
                // needs to know about the selection.
                _applicationController.SelectedPlateFromRibbonMenu = plate;
                _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, plate, this, false);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
