using System;
using System.Collections.Generic;

namespace Draviza.Piro.Domain
{
  /// <summary>
  /// Orders positions for pipetting. Positions on one plate that keeps ordering follow the plate's
  /// list order. Positions on different plates follow arrestor order on the base plate, and
  /// otherwise compare equal.
  /// </summary>
  public class KeepPositionOrderingComparer : IComparer<Position>
  {
    public int Compare(Position pos1, Position pos2)
    {
      Coordinates coordsPos1 = pos1.GlobalCoordinates;
      Coordinates coordsPos2 = pos2.GlobalCoordinates;


      // common case
      if (coordsPos1.X == coordsPos2.X && coordsPos1.Y == coordsPos2.Y)
      {
        return 0;
      }


      // same plate
      if (pos1.Plate == pos2.Plate && pos1.Plate.KeepPositionOrdering)
      {
        // Both indices come from pos1's plate's list. This is valid here because the condition
        // requires both positions to be on that plate.
        int pos1Index = pos1.Plate.Positions.IndexOf(pos1);
        int pos2Index = pos1.Plate.Positions.IndexOf(pos2);

        if (pos1Index > pos2Index)
        {
          return 1;
        }
        else if (pos1Index == pos2Index)
        {
          return 0;
        }
        else // pos1Index < pos2Index
        {
          return -1;
        }
      }
      //CASE 2 two plates are compared, stack order of plates is considered. If the order cannot be detected, the comparison uses unmodified values
      Arrestor pos1Arrestor = pos1.Plate.ParentArrestor;
      Arrestor pos2Arrestor = pos2.Plate.ParentArrestor;
      BasePlate basePlate1 = pos1.Plate.BasePlate;
      BasePlate basePlate2 = pos2.Plate.BasePlate;

      // If any plate or arrestor link is missing, the stack order is unknown and the method falls
      // through to 0.
      if ((basePlate1 != null) && (basePlate2 != null) && (pos1Arrestor != null) && (pos2Arrestor != null))
      {
        // Each arrestor is looked up in its own base plate's list. An arrestor not in that list gets
        // index -1 and sorts first.
        int positionIndexBasePlate1 = basePlate1.Arrestors.IndexOf(pos1Arrestor);
        int positionIndexBasePlate2 = basePlate2.Arrestors.IndexOf(pos2Arrestor);
        if (positionIndexBasePlate1 > positionIndexBasePlate2)
        {
          return 1;
        }
        else if (positionIndexBasePlate1 < positionIndexBasePlate2)
        {
          return -1;
        }
      }
      // Returning 0 for positions on unrelated plates means a sort keeps no defined order between
      // them.
      return 0;
    }

    /// <summary>
    /// Contents compare by the position of their well, so every content must sit in a well that has
    /// a position.
    /// </summary>
    public int Compare(Content content1, Content content2)
    {
      return this.Compare(content1.Well.Position, content2.Well.Position);
    }
  }
}
