using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;
using System.Collections.ObjectModel;

namespace Draviza.Piro.AppController.UndoManagerCommands.Helpers
{
    public class ModelBaseToPositionHelper
    {
        /// <summary>
        /// Flattens groups, contents, positions and functional areas into their positions. Other
        /// types are skipped; duplicates are kept, and the result is read-only.
        /// </summary>
        public static ReadOnlyCollection<Position> ModelBaseToPositions(IEnumerable<ModelBase> modelBaseObjects)
        {
            /* loop all objects, if object is Containers, add the positions of that to the new object list
               if Position is contained add that position to the list and return a read only collection for clarity
            */

            List<Position> positions = new List<Position>();

            foreach (ModelBase item in modelBaseObjects)
            {
                if (item is PositionGroup)
                {
                    positions.AddRange((item as PositionGroup).Positions.Select(i => i));
                }
                else if (item is Content)
                {
                    // A content contributes the position of its well.
                    positions.Add((item as Content).Well.Position);
                }
                else if (item is Position)
                {
                    positions.Add(item as Position);
                }
                else if (item is FunctionalArea)
                {
                    positions.AddRange((item as FunctionalArea).Positions);
                }
            }

            return positions.AsReadOnly();
        }
    }
}
