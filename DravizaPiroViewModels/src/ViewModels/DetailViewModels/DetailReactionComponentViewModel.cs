/*
 * Wraps one reaction component as a list row and supplies the two hooks its base class declares:
 * checking a property value with the reaction component validator, and building the undoable
 * update from the earlier state and the component as it is now.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A row of a reaction's components (ReactionComponentUpdateCommand).
    /// </summary>
    public class DetailReactionComponentViewModel : DetailComponentViewModel<ReactionComponent>
    {
        public DetailReactionComponentViewModel(ReactionComponent component, IApplicationController applicationController)
            : base(component, applicationController)
        {
        }

        public ReactionComponent ReactionComponent
        {
            get { return Component; }
        }

        protected override ValidationMessage Validate(string property, object value)
        {
            return GetValidator<ReactionComponent>().ValidateProperty(property, value, Component);
        }

        protected override CUndoableCommand CreateUpdateCommand(ReactionComponent before)
        {
            // The second argument is the live component, so the command pairs it with the before
            // snapshot it is given.
            return new ReactionComponentUpdateCommand(before, Component, _applicationController);
        }
    }
}
