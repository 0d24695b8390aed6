/*
 * Holds how a plate is filled: the orientation, and whether filling starts on a new row or column.
 * The default is vertical with a new start, and CopyTo writes both values into another instance.
 */
using System;

namespace Draviza.Piro.Domain
{
  [Serializable]
  public class PlateUsageStrategy
  {
    private UsageOrientation _orientation;
    private bool _startWithNewRowColumn;

    public PlateUsageStrategy() :
      this(UsageOrientation.Vertical, true)
    {
    }

    /// <summary>
    /// The second argument sets StartWithNewRowColumn whichever orientation is given.
    /// </summary>
    public PlateUsageStrategy(UsageOrientation orientation, bool startWithNewColumn)
    {
      this._orientation = orientation;
      this._startWithNewRowColumn = startWithNewColumn;
    }

    public UsageOrientation Orientation
    {
      get
      {
        return this._orientation;
      }
      set
      {
        this._orientation = value;
      }
    }

    public bool StartWithNewRowColumn
    {
      get
      {
        return this._startWithNewRowColumn;
      }
      set
      {
        this._startWithNewRowColumn = value;
      }
    }
    public void CopyTo(PlateUsageStrategy target)
    {
      target._orientation = this._orientation;
      target._startWithNewRowColumn = this._startWithNewRowColumn;
    }


  }
}
