/*
 * Reaction variant of the storage add-positions command. It retargets the base flow at the
 * project's reaction area for lookup, creation and rearranging. Positions that have no functional
 * area, or an area that is not a reaction area, are treated as needing to join it.
 */
using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionAddPositionsCommand : StorageAddPositionsUCmd
    {
        public ReactionAddPositionsCommand(IEnumerable<Position> positions, StorageDefinition existingDefinition, IApplicationController appCtrl)
            : base(positions, existingDefinition, appCtrl)
        {
        }

        protected override void RearrangePositionsOfArea(ContentArea area)
        {
            ReactionArea sa = area as ReactionArea;
            // The area must be a ReactionArea; any other type leaves sa null and the call throws.
            sa.RearrangePositions();
        }

        protected override ContentArea ContentArea
        {
            // Looked up on every access, so it returns null until the current project has a
            // reaction area.
            get { return AppCtrl.GetCurrentProject().FindFunctionalArea<ReactionArea>(); }
        }

        protected override ContentArea CreateNewContentArea()
        {
            return new ReactionArea();
        }

        protected override void AddNonMatchingContentAreaPositions(List<Position> positionsWithoutMatchingContentArea)
        {
            foreach (Position p in Positions)
            {
                if ((p.FunctionalArea == null) ||
                    !(p.FunctionalArea is ReactionArea))
                {
                    positionsWithoutMatchingContentArea.Add(p);
                }
            }
        }
    }
}
