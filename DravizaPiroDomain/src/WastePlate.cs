using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A plate whose positions hold WasteBox allocations; one plate may be marked as the one with
    /// the tip ejection hole.
    /// </summary>
    [Serializable]
    public class WastePlate : Plate
    {
        /// <summary>
        /// Indicates if a waste tip ejection hole is configured for this waste plate.
        /// </summary>
        private Boolean _isWasteHolePlate;

        /// <summary>
        /// Creates a new instance of the waste plate with the given boundaries.
        /// </summary>
        /// <param name="boundaries">The back upper left, back upper right, front lower left.</param>
        internal WastePlate(IEnumerable<Coordinates> boundaries)
            : base(boundaries)
        {
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Indicates whether this waste plate is the one containing the waste hole.
        /// </summary>
        public Boolean IsWasteHolePlate
        {
            get { return _isWasteHolePlate; }
            set
            {
                _isWasteHolePlate = value;
            }
        }

        public override Plate Clone()
        {
            var wp = new WastePlate(Boundaries);
            CopyTo(wp);
            return wp;
        }

        public override void CopyTo(Plate target)
        {
            base.CopyTo(target);

            if (target is WastePlate)
            {
                ((WastePlate)target).IsWasteHolePlate = IsWasteHolePlate; 

                if (Positions != null)
                {
                    // Assumes the target has the same number of positions and that every source
                    // position holds a WasteBox. Each box is rebuilt rather than shared, including
                    // its drop-tip rectangle.
                    for (int i = 0; i < Positions.Count; i++)
                    {
                        var sourcePos = Positions[i];
                        var targetPos = target.Positions[i];
                        WasteBox id = sourcePos.Allocation as WasteBox;
                        WasteBox targetId = new WasteBox(id.Diameter); 
                        if (id.HasDropTipArea) targetId.CreateWasteBoxDropTipRect((int)id.DropTipArea.X, (int)id.DropTipArea.Y, (int)id.DropTipArea.Width, (int)id.DropTipArea.Height);
                        targetPos.Allocation = targetId;
                        targetPos.Allocation.HeightTopEdge = sourcePos.Allocation.HeightTopEdge;
                        targetPos.Allocation.Length = sourcePos.Allocation.Length;
                    }
                }
            }
        }
    }
}
