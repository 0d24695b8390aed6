using System;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the positions of all tip racks on the base plate.
    /// </summary>
    [Serializable]
    public class TipArea : FunctionalArea
    {
        public TipArea()
        {
            this.ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Returns the first available tip in the order of the area's positions, or null when no
        /// tip is left.
        /// </summary>
        public Tip GetNextAvailableTip()
        {
            lock (this._positions)
            {
                return this._positions
                    .Select(position => position.Allocation as Tip)
                    .FirstOrDefault(tip => tip != null && tip.TipState == TipState.Available);
            }
        }

        #region IClonable Members
        public override object Clone()
        {
            TipArea tipArea = new TipArea();
            tipArea.IsClone = true;
            CopyTo(tipArea);
            return tipArea;
        }
        #endregion
    }
}
