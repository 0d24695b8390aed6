using System;
using System.Collections.Generic;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A tip rack: a plate whose positions hold tips.
    /// </summary>
    [Serializable]
    public class TipPlate : Plate
    {
        private Coordinates3D _tipAdjustmentCoordinates;
        private bool _isAdjusted;
        private int _tipAdjustmentDeltaZ;

        /// <summary>
        /// Creates a new instance of the tip plate with the given boundaries.
        /// </summary>
        internal TipPlate(IEnumerable<Coordinates> boundaries)
            : base(boundaries)
        {
        }

        /// <summary>
        /// Gets the point, relative to the plate, at which a tip is adjusted; null until
        /// <see cref="CreateTipAdjustmentCoordinates"/> is called.
        /// </summary>
        public Coordinates3D TipAdjustmentCoordinates
        {
            get { return _tipAdjustmentCoordinates; }
        }

        public void CreateTipAdjustmentCoordinates(int x, int y, int z)
        {
            _tipAdjustmentCoordinates = new Coordinates3D(x, y, z);
        }

        /// <summary>
        /// Gets or sets whether the tips of this rack have been adjusted.
        /// </summary>
        public bool IsAdjusted
        {
            get { return _isAdjusted; }
            set { _isAdjusted = value; }
        }

        /// <summary>
        /// Gets or sets the Z delta the adjustment found for the tips of this rack.
        /// </summary>
        public int TipAdjustmentDeltaZ
        {
            get { return _tipAdjustmentDeltaZ; }
            set { _tipAdjustmentDeltaZ = value; }
        }

        /// <summary>
        /// Sets the state of every tip on this rack.
        /// </summary>
        public void MarkAllTipsAs(TipState tipState)
        {
            foreach (var position in Positions)
            {
                var tip = position.Allocation as Tip;

                if (tip != null)
                {
                    tip.TipState = tipState;
                }
            }
        }
    }
}
