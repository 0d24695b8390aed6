/*
 * Reuses the dilution definition's remove-position command for a normalization definition, passing
 * every argument to the base unchanged and adding no behavior.
 */
#region

using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.Domain;

#endregion

namespace Draviza.Piro.AppController.UndoManagerCommands.Normalization
{
    public class NormalizationDefinitionRemovePositionUCmd : DilutionDefinitionRemovePositionUCmd
    {
        public NormalizationDefinitionRemovePositionUCmd(
            IApplicationController appCtrl, DilutionBase dilution, IEnumerable<Position> positions)
            : base(appCtrl, dilution, positions)
        {
        }
    }
}
