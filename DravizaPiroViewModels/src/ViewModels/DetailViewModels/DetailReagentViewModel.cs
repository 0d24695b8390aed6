/*
 * Binds the reagent detail pane to the selected reagent's name, viscosity and carry-over switch.
 * Each setter becomes one undoable properties command built through Edit, so the reagent already
 * holds the new value when the command runs, and the command also gets a clone of the old state. A
 * new name is first checked by the reagent validator.
 */
using System;
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reagents;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The selected reagent: name, viscosity, alternative wells and whether their fluid is carried
    /// over; a change goes through ReagentUpdatePropertiesUCmd.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailReagentViewModel : DetailContentViewModel<Reagent>
    {
        [ImportingConstructor]
        public DetailReagentViewModel(IDetailReagentView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        public string Name
        {
            get { return Item.DisplayName; }
            set
            {
                // On refusal the pane refreshes and Update is never reached, so no command is
                // executed.
                if (!IsRefused(GetValidator<Reagent>().ValidateName(value, Item)))
                {
                    Update(reagent => reagent.DisplayName = value);
                }
            }
        }

        public Viscosity Viscosity
        {
            get { return Item.Viscosity; }
            set { Update(reagent => reagent.Viscosity = value); }
        }

        public bool ShouldCarryOverFluidToAlternativeWells
        {
            get { return Item.ShouldCarryOverFluidToAlternativeWells; }
            set { Update(reagent => reagent.ShouldCarryOverFluidToAlternativeWells = value); }
        }

        private void Update(Action<Reagent> change)
        {
            Execute(new ReagentUpdatePropertiesUCmd(Edit(Item, change), Item, _applicationController));
        }
    }
}
