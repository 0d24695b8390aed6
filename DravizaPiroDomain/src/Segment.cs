using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A group of positions of a fluid plate, e.g. one strip of a plate, with a user given id.
    /// </summary>
    [Serializable]
    public class Segment : ModelBase
    {
        private readonly FluidPlate _fluidPlate;
        private readonly List<Position> _positions = new List<Position>();
        private int _internalNumber;
        private string _id;
        private bool _isFixed;

        internal Segment(FluidPlate fluidPlate, IEnumerable<Position> positions, int internalNumber)
        {
            if (fluidPlate == null)
                throw new ArgumentNullException("fluidPlate");

            _fluidPlate = fluidPlate;
            _positions.AddRange(positions);
            _internalNumber = internalNumber;
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets the plate the segment belongs to.
        /// </summary>
        public FluidPlate FluidPlate
        {
            get { return _fluidPlate; }
        }

        public ReadOnlyCollection<Position> Positions
        {
            get { return _positions.AsReadOnly(); }
        }

        /// <summary>
        /// Gets or sets the number of the segment on its plate.
        /// </summary>
        public int InternalNumber
        {
            get { return _internalNumber; }
            set { _internalNumber = value; }
        }

        /// <summary>
        /// Gets or sets the id the user gave the segment; it must be unique among segments and
        /// plate ids on the base plate (see SegmentValidator).
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets whether the segment is fixed.
        /// </summary>
        public bool IsFixed
        {
            get { return _isFixed; }
            set { _isFixed = value; }
        }
    }
}
