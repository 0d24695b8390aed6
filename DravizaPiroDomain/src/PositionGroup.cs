using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// An ordered group of positions of a content area, e.g. a sample group, a reaction or a
    /// storage definition.
    /// </summary>
    [Serializable]
    public class PositionGroup : ModelBase
    {
        /// <summary>
        /// The grouped positions in their order; the list instance is also the lock object.
        /// </summary>
        protected readonly List<Position> _positions = new List<Position>();

        /// <summary>
        /// The content area holding the group; set when the area adds the group.
        /// </summary>
        protected ContentArea _area;

        private Viscosity _viscosity = Viscosity.Normal;

        public PositionGroup()
        {
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the content area that holds this group.
        /// </summary>
        public virtual ContentArea ContentArea
        {
            get { return _area; }
            set { _area = value; }
        }

        /// <summary>
        /// Gets or sets the viscosity of the group's contents.
        /// </summary>
        public Viscosity Viscosity
        {
            get { return _viscosity; }
            set { _viscosity = value; }
        }

        /// <summary>
        /// Gets the plates the group's positions are on, in the order of the positions.
        /// </summary>
        public IEnumerable<Plate> Plates
        {
            get { return Positions.Select(position => position.Plate).Distinct().ToList(); }
        }

        /// <summary>
        /// Gets the grouped positions in their order.
        /// </summary>
        public ReadOnlyCollection<Position> Positions
        {
            get { return _positions.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a position to the group.
        /// </summary>
        /// <param name="position">The position to add.</param>
        /// <param name="insertAt">Index to insert the position at; -1 appends it.</param>
        public virtual void AddPosition(Position position, int insertAt = -1)
        {
            if (position == null)
            {
                throw new ArgumentNullException("position");
            }

            lock (_positions)
            {
                if (insertAt == -1)
                {
                    _positions.Add(position);
                }
                else
                {
                    _positions.Insert(insertAt, position);
                }
            }
        }

        /// <summary>
        /// Appends a range of positions to the group.
        /// </summary>
        public virtual void AddPositionRange(IEnumerable<Position> positionCollection)
        {
            if (positionCollection == null)
            {
                throw new ArgumentNullException("positionCollection");
            }

            foreach (Position position in positionCollection)
            {
                AddPosition(position, -1);
            }
        }

        /// <summary>
        /// Removes a position from the group.
        /// </summary>
        public virtual void RemovePosition(Position position)
        {
            lock (_positions)
            {
                _positions.Remove(position);
            }
        }

        /// <summary>
        /// Replaces a position of the group by another one at the same index.
        /// </summary>
        public virtual void ReplacePosition(Position positionToReplace, Position newPosition)
        {
            lock (_positions)
            {
                int index = _positions.IndexOf(positionToReplace);
                if (index < 0)
                {
                    throw new ArgumentException("Given position to replace not found within the position group.");
                }
                _positions[index] = newPosition;
            }
        }

        /// <summary>
        /// Removes all positions from the group.
        /// </summary>
        public virtual void ClearPositions()
        {
            lock (_positions)
            {
                _positions.Clear();
            }
        }

        #region Transport source members shared by the groups that are sources

        public string SourceName
        {
            get { return DisplayName; }
        }

        /// <summary>
        /// A group as transport source offers no default volume.
        /// </summary>
        public int DefaultVolume
        {
            get { return 0; }
        }

        /// <summary>
        /// The full display coordinate of the group's first position; empty for an empty group.
        /// </summary>
        public string StartDisplayCoordinate
        {
            get
            {
                if (Positions.Count < 1)
                {
                    return string.Empty;
                }
                return Positions[0].FullDisplayCoordinate;
            }
        }

        public ReadOnlyCollection<FluidTransport> FindFluidTransports(FluidTransportDirection direction)
        {
            if (_area == null)
            {
                return new List<FluidTransport>().AsReadOnly();
            }
            return _area.Project.FindFluidTransportsForPositionGroup(this, direction);
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            var clone = new PositionGroup();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }

        /// <summary>
        /// Copies name, identity, area and positions to the target group. The positions are shared,
        /// not cloned.
        /// </summary>
        public virtual void CopyTo(PositionGroup target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.DisplayName = DisplayName;
            target.ObjectId = ObjectId;
            target._area = _area;
            lock (target._positions)
            {
                target._positions.Clear();
                target._positions.AddRange(_positions);
            }
        }

        #endregion
    }
}
