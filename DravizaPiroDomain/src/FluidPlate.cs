using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Domain.Elevation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A plate whose positions hold wells. Its wells can be grouped in segments, it may list the
    /// tips that fit its wells and the elevations a transport line must not cross.
    /// </summary>
    [Serializable]
    public class FluidPlate : Plate
    {
        private bool _shouldDoLevelsensing = true;
        private bool _shouldDoMultidispensing = true;
        private int _aspirationDeltaAfterLLS;
        private bool _disableCleanTip;
        private bool _canAlterMultidispensingOption;
        private int _multidispensingHeightOffset;
        private List<PlateElevation> _plateElevations = new List<PlateElevation>();
        private readonly List<Tip> _feasibleTips = new List<Tip>();
        private readonly List<Segment> _segments = new List<Segment>();

        /// <summary>
        /// Creates a new instance of the fluid plate with the given boundaries.
        /// </summary>
        internal FluidPlate(IEnumerable<Coordinates> boundaries)
            : base(boundaries)
        {
        }

        /// <summary>
        /// Gets or sets whether the wells of this plate are measured by level sensing. Setting it
        /// applies the value to every well of the plate.
        /// </summary>
        public bool ShouldDoLevelsensing
        {
            get { return _shouldDoLevelsensing; }
            set
            {
                _shouldDoLevelsensing = value;
                foreach (Well well in Positions.Select(p => p.Allocation).OfType<Well>())
                {
                    well.ShouldDoLevelsensing = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether multidispensing is used for the wells of this plate. Setting it
        /// applies the value to every well of the plate.
        /// </summary>
        public bool ShouldDoMultidispensing
        {
            get { return _shouldDoMultidispensing; }
            set
            {
                _shouldDoMultidispensing = value;
                foreach (Well well in Positions.Select(p => p.Allocation).OfType<Well>())
                {
                    well.ShouldDoMultidispensing = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the height the tip moves after level sensing before it aspirates.
        /// </summary>
        public int AspirationDeltaAfterLLS
        {
            get { return _aspirationDeltaAfterLLS; }
            set { _aspirationDeltaAfterLLS = value; }
        }

        public bool DisableCleanTip
        {
            get { return _disableCleanTip; }
            set { _disableCleanTip = value; }
        }

        public bool CanAlterMultidispensingOption
        {
            get { return _canAlterMultidispensingOption; }
            set { _canAlterMultidispensingOption = value; }
        }

        public int MultidispensingHeightOffset
        {
            get { return _multidispensingHeightOffset; }
            set { _multidispensingHeightOffset = value; }
        }

        /// <summary>
        /// Gets or sets the elevations of this plate.
        /// </summary>
        public List<PlateElevation> PlateElevations
        {
            get { return _plateElevations; }
            set { _plateElevations = value; }
        }

        /// <summary>
        /// Gets the tips that can be used with the wells of this plate.
        /// </summary>
        public ReadOnlyCollection<Tip> FeasibleTips
        {
            get { return _feasibleTips.AsReadOnly(); }
        }

        /// <summary>
        /// Whether a reaction that is not fixed (sticky) has wells on this plate.
        /// </summary>
        public bool HasNonStickyReactions()
        {
            return Positions.Select(position => position.FunctionalArea).OfType<ReactionArea>().Distinct()
                .SelectMany(area => area.PositionGroups.OfType<ReactionDefinition>())
                .Any(reaction => !reaction.IsSticky && reaction.Positions.Any(position => position.Plate == this));
        }

        public void AddFeasibleTip(Tip tip)
        {
            if (tip == null)
                throw new ArgumentNullException("tip");

            _feasibleTips.Add(tip);
        }

        #region Segments

        public ReadOnlyCollection<Segment> Segments
        {
            get { return _segments.AsReadOnly(); }
        }

        public bool HasSegment
        {
            get { return _segments.Count > 0; }
        }

        /// <summary>
        /// Creates a segment of the given positions; it gets the internal number after the highest
        /// one on this plate, so the first segment is number 1.
        /// </summary>
        public Segment CreateSegment(IEnumerable<Position> positions)
        {
            if (positions == null)
                throw new ArgumentNullException("positions");

            int internalNumber = _segments.Count == 0 ? 1 : _segments.Max(s => s.InternalNumber) + 1;
            var segment = new Segment(this, positions, internalNumber);
            _segments.Add(segment);
            return segment;
        }

        /// <summary>
        /// Adds an existing segment of this plate at the end of the list.
        /// </summary>
        public void AddSegment(Segment segment)
        {
            if (segment == null)
                throw new ArgumentNullException("segment");

            if (segment.FluidPlate != this)
                throw new ArgumentException("The segment belongs to another plate.", "segment");

            _segments.Add(segment);
        }

        public void RemoveSegment(Segment segment)
        {
            _segments.Remove(segment);
        }

        /// <summary>
        /// Returns the segment with the given internal number, or null.
        /// </summary>
        public Segment FindSegmentForInternalNumber(int internalNumber)
        {
            return _segments.FirstOrDefault(s => s.InternalNumber == internalNumber);
        }

        #endregion
    }
}
