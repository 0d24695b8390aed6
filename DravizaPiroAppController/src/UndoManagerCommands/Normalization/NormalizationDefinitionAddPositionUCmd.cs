/*
 * Supplies the three normalization hooks that the inherited dilution add-position command uses:
 * where to find the project's normalization area, how to make a new one, and how to tell whether a
 * position already lies in such an area.
 */
using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Normalization
{
    /// <summary>
    /// Adds positions to a normalization definition: the dilution flow with the normalization
    /// area, whose positions hold normalization contents.
    /// </summary>
    public class NormalizationDefinitionAddPositionUCmd : DilutionDefinitionAddPositionUCmd
    {
        public NormalizationDefinitionAddPositionUCmd(IApplicationController appCtrl, DilutionBase definition, IEnumerable<Position> positions)
            : base(appCtrl, definition, positions)
        {
        }

        protected override ContentArea FindFunctionalArea()
        {
            // The type argument alone selects the normalization area over other functional areas
            // of the current project.
            return _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
        }

        protected override ContentArea CreateNewContentArea()
        {
            return new NormalizationArea();
        }

        protected override bool IsInMatchingArea(Position position)
        {
            // A position in another kind of area, or with no area at all (null), gives false.
            return position.FunctionalArea is NormalizationArea;
        }
    }
}
