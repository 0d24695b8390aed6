/*
 * Rule set for removing a position from a functional area. Removal is allowed only when the area
 * contains the position and the position's plate is not a tip plate, waste plate or waste hole.
 * The removal step itself does no extra work.
 */
using System;
using System.Linq;

namespace Draviza.Piro.Domain
{
  public class PCRRemoveFunctionalAreaRules : IRemoveFunctionalAreaRules
  {
    #region IRemoveFunctionalAreaRules Members

    public bool IsRemoveFunctionalAreaPossible(Position position, FunctionalArea functionalArea)
    {
      if (!functionalArea.Positions.Contains(position))
        return false;

      if ((position.Plate is TipPlate) || (position.Plate is WastePlate) || (position.Plate is WasteHole))
        return false;

      return true;
    }

    public void PerformRemoveFunctionalAreaLogic(Position position, FunctionalArea functionalArea)
    {
    }
    #endregion
  }
}
