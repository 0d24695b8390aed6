using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    /// <summary>
    /// This class defines a command for editing a standard content.
    /// </summary>
    public class StandardContentUpdateCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;

        /// <summary>
        /// The edited object is changed in place; its owning StandardDefinition is recalculated
        /// after every change.
        /// </summary>
        private StandardContent _originalToEdit;   // Typically a cloned object of the original standard.
        private StandardContent _modified;         // This is a temporary object with the properties to be edited

        // The following definition is used to save the values before executing any edition,
        // this way, when requesting an Undo on a saved dialog, we revert to the original saved values.
        private StandardContent _originalSaved;

        /// <summary>
        /// Constructor of StandardUpdateCommand.
        /// </summary>
        /// <param name="originalToEdit">The original definition to edit.</param>
        /// <param name="modified">A temporary object containing the properties that will be updated.</param>
        /// <param name="appController">The ApplicationController</param>
        public StandardContentUpdateCommand(StandardContent originalToEdit, StandardContent modified,
            IApplicationController appController)
        {
            _originalToEdit = originalToEdit;
            _modified = modified;
            _appController = appController;

            // The snapshot is taken once at construction, so undo restores the values the content
            // had before this command, even after several redos.
            _originalSaved = (originalToEdit.Clone()) as StandardContent;
        }

        /// <summary>
        /// Executes the command. Since _modified is an independent and temporary object, we copy the values
        /// that we want to edit from _modified to _originalToEdit. This way _originalToEdit is updated.
        /// </summary>
        public override void Execute()
        {
            _modified.CopyTo(_originalToEdit);
            // The owning definition is recalculated after the copy, because the values derived
            // from a content depend on its new values.
            _originalToEdit.StandardDefinition.ReacalculateContent();
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _originalToEdit, this, false);
            }
        }

        /// <summary>
        /// If we request undo over the command, we revert _originalToedit to _originalSaved.
        /// </summary>
        public override void UndoExecute()
        {
            _originalSaved.CopyTo(_originalToEdit);
            // The same recalculation is needed on undo; without it the derived values of the
            // standard would still reflect the edited content.
            _originalToEdit.StandardDefinition.ReacalculateContent();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _originalToEdit, this, false);
            }
        }
    }
}
