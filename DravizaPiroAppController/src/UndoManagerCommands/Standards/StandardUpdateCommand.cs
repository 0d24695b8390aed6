using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    /// <summary>
    /// This class defines a command for editing a standard.
    /// </summary>
    public class StandardUpdateCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;

        private StandardDefinition _originalToEdit;   // Typically a cloned object of the original standard.
        /// <summary>
        /// The edits live in this separate object until Execute copies them into _originalToEdit.
        /// </summary>
        private StandardDefinition _modified;         // This is a temporary object with the properties to be edited
        
        // The following definition is used to save the values before executing any edition,
        // this way, when requesting an Undo on a saved dialog, we revert to the original saved values.
        private StandardDefinition _originalSaved;

        /// <summary>
        /// Only filled when a premade standard becomes non-premade; null in every other case, and
        /// UndoExecute skips the restore then.
        /// </summary>
        private Dictionary<StandardContent, Double> _savedConcentrations;

        /// <summary>
        /// Constructor of StandardUpdateCommand.
        /// </summary>
        /// <param name="originalToEdit">The original definition to edit.</param>
        /// <param name="modified">A temporary object containing the properties that will be updated.</param>
        /// <param name="appController">The ApplicationController</param>
        public StandardUpdateCommand(StandardDefinition originalToEdit, StandardDefinition modified,
            IApplicationController appController)
        {
            _originalToEdit = originalToEdit;
            _modified = modified;
            _appController = appController;

            // If we are updating a saved Premade standard to become a Non-Premade one, we must store
            // the original values of concentration before deleting them.
            if (_originalToEdit.IsPremade && !_modified.IsPremade)
            {
                _savedConcentrations = new Dictionary<StandardContent, double>();
                foreach (StandardContent content in _originalToEdit.ContentList)
                {
                    _savedConcentrations.Add(content, content.Concentration);
                }
            }
            // The clone is taken in the constructor, before Execute runs, so undo always returns
            // to the state the standard had when the command was created.
            _originalSaved = (originalToEdit.Clone()) as StandardDefinition;
        }

        /// <summary>
        /// Executes the command. Since _modified is an independent and temporary object, we copy the values
        /// that we want to edit from _modified to _originalToEdit. This way _originalToEdit is updated.
        /// </summary>
        public override void Execute()
        {
            _modified.CopyTo(_originalToEdit);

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

            // In Non-Prermade standards, we restore the original saved values of concentration.
            if (_savedConcentrations != null)
            {
                foreach (StandardContent content in _originalToEdit.ContentList)
                {
                    // Keys are the content instances themselves, so this lookup throws
                    // KeyNotFoundException if the ContentList holds contents other than those
                    // present when the command was constructed.
                    content.Concentration = _savedConcentrations[content];
                }
            }
                
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _originalToEdit, this, false);
            }
        }
    }
}
