/*
 * Narrows the dilution remove-any-position command to normalization. The inherited flow gets a
 * filter that matches only NormalizationDefinition instances, and a factory for the matching
 * remove-position subcommand.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Normalization
{
    /// <summary>
    /// Removes positions that may belong to any normalization definitions: the dilution flow with
    /// normalization definitions and their remove-position command.
    /// </summary>
    public class NormalizationRemoveAnyNormalizationPositionUCmd : DilutionRemoveAnyDilutionPositionUCmd
    {
        public NormalizationRemoveAnyNormalizationPositionUCmd(IApplicationController appCtrl, IEnumerable<Position> positions)
            : base(appCtrl, positions)
        {
        }

        protected override bool IsMatchingDefinition(DilutionBase definition)
        {
            // This is a type test, so definitions of other dilution kinds are passed over, and
            // null gives false.
            return definition is NormalizationDefinition;
        }

        protected override CUndoableCommand CreateRemovePositionCommand(DilutionBase definition, List<Position> positions)
        {
            // The command is returned without being executed, and the definition and positions go
            // to it unchanged.
            return new NormalizationDefinitionRemovePositionUCmd(_applicationController, definition, positions);
        }
    }
}
