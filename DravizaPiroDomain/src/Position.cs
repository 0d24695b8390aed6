using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A position on a plate (e.g. a well or a tip slot). Its coordinates are relative to the
    /// arrestor the plate sits on; it holds an allocation (well, tip, waste box) and may belong to a
    /// functional area.
    /// </summary>
    [Serializable]
    public class Position : ModelBase
    {
        private readonly Plate _plate;
        private Coordinates _coordinates;
        private Coordinates3D _offset = new Coordinates3D(0, 0, 0);
        private Allocation _allocation;
        private FunctionalArea _functionalArea;
        private string _displayCoordinate;
        private int _internalId;
        private PositionLabelingInfo _positionLabelingInfo;
        private FunctionalAreaLocationInfo _functionalAreaLocationInfo;

        /// <summary>
        /// Positions are created by their plate (<see cref="Draviza.Piro.Domain.Plate.CreatePosition(int, int)"/>).
        /// </summary>
        internal Position(Plate plate, int x, int y)
        {
            if (plate == null)
                throw new ArgumentNullException("plate");

            _plate = plate;
            _coordinates = new Coordinates(x, y);
            ObjectId = Guid.NewGuid();
        }

        internal Position(Plate plate, int x, int y, Allocation allocation)
            : this(plate, x, y)
        {
            Allocation = allocation;
        }

        #region Location

        /// <summary>
        /// Gets the plate the position is on.
        /// </summary>
        public Plate Plate
        {
            get { return _plate; }
        }

        /// <summary>
        /// Gets or sets the coordinates relative to the plate's parent arrestor.
        /// </summary>
        public Coordinates Coordinates
        {
            get { return _coordinates; }
            set { _coordinates = value; }
        }

        /// <summary>
        /// Gets the coordinates on the base plate: the coordinates of the plate's parent arrestor
        /// plus the position's own coordinates. A plate not (yet) on the base plate, such as a
        /// repository plate sorted before it is placed, counts as lying at the origin.
        /// </summary>
        public Coordinates GlobalCoordinates
        {
            get
            {
                Coordinates plateCoordinates = _plate.ParentArrestor != null ? _plate.GlobalCoordinates : new Coordinates(0, 0);
                return new Coordinates(plateCoordinates.X + _coordinates.X, plateCoordinates.Y + _coordinates.Y);
            }
        }

        /// <summary>
        /// Gets the coordinates the robot moves to: the global coordinates relative to the base
        /// plate's reference arrestor, corrected by the plate's and the position's offsets.
        /// </summary>
        public Coordinates RobotCoordinates
        {
            get
            {
                Coordinates globalCoordinates = GlobalCoordinates;
                int x = globalCoordinates.X + _plate.PositionOffset.X + _offset.X;
                int y = globalCoordinates.Y + _plate.PositionOffset.Y + _offset.Y;
                if (_plate.BasePlate != null)
                {
                    x -= _plate.BasePlate.RefX;
                    y -= _plate.BasePlate.RefY;
                }
                return new Coordinates(x, y);
            }
        }

        /// <summary>
        /// Gets or sets the offset of this single position, used to fine tune the robot's moves.
        /// </summary>
        public Coordinates3D Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// Gets or sets an id that identifies the position within its plate definition.
        /// </summary>
        public int InternalId
        {
            get { return _internalId; }
            set { _internalId = value; }
        }

        /// <summary>
        /// Gets or sets the coordinate shown for the position on its plate, e.g. 'A1'.
        /// </summary>
        public string DisplayCoordinate
        {
            get { return _displayCoordinate; }
            set { _displayCoordinate = value; }
        }

        /// <summary>
        /// Gets the coordinate in the form 'PlateDisplayCoordinate.PositionDisplayCoordinate',
        /// e.g. '3.A1'.
        /// </summary>
        public string FullDisplayCoordinate
        {
            get { return _plate.DisplayCoordinate + "." + _displayCoordinate; }
        }

        /// <summary>
        /// Gets the segments of the plate that hold this position (none on a plate that is no fluid plate).
        /// </summary>
        public IEnumerable<Segment> Segments
        {
            get
            {
                var fluidPlate = _plate as FluidPlate;
                return fluidPlate == null ? new List<Segment>() : fluidPlate.Segments.Where(segment => segment.Positions.Contains(this)).ToList();
            }
        }

        #endregion

        #region Allocation and Functional Area

        /// <summary>
        /// Gets or sets what the position holds (well, tip, waste box). Setting it links the
        /// allocation back to this position.
        /// </summary>
        public Allocation Allocation
        {
            get { return _allocation; }
            set
            {
                _allocation = value;
                if (_allocation != null)
                {
                    _allocation.Position = this;
                }
            }
        }

        /// <summary>
        /// Gets or sets the functional area the position belongs to; null for a free position.
        /// </summary>
        public FunctionalArea FunctionalArea
        {
            get { return _functionalArea; }
            set { _functionalArea = value; }
        }

        /// <summary>
        /// Gets the position groups of the position's functional area that contain the position.
        /// </summary>
        public ReadOnlyCollection<PositionGroup> PositionGroups
        {
            get
            {
                var contentArea = _functionalArea as ContentArea;
                if (contentArea == null)
                {
                    return new List<PositionGroup>().AsReadOnly();
                }
                return contentArea.FindPositionGroupsForPosition(this);
            }
        }

        /// <summary>
        /// Gets whether a fluid transport of the project leads from or to this position.
        /// </summary>
        public bool HasFluidTransport
        {
            get
            {
                Project project = null;
                if (_functionalArea != null)
                {
                    project = _functionalArea.Project;
                }
                else if (_plate.BasePlate != null && _plate.BasePlate.Robot != null)
                {
                    project = _plate.BasePlate.Robot.Project;
                }

                if (project == null)
                {
                    return false;
                }
                return project.FindFluidTransportsForPosition(this, FluidTransportDirection.Both).Count > 0;
            }
        }

        #endregion

        #region Display Information

        /// <summary>
        /// Gets or sets how the position's label is drawn when the plate labels single positions.
        /// </summary>
        public PositionLabelingInfo PositionLabelingInfo
        {
            get { return _positionLabelingInfo; }
            set { _positionLabelingInfo = value; }
        }

        /// <summary>
        /// Gets or sets the area drawn for the position's functional area; null for the default
        /// area around the position.
        /// </summary>
        public FunctionalAreaLocationInfo FunctionalAreaLocationInfo
        {
            get { return _functionalAreaLocationInfo; }
            set { _functionalAreaLocationInfo = value; }
        }

        /// <summary>
        /// Sets the area drawn for the position's functional area.
        /// </summary>
        /// <param name="offset">Offset of the area from the position.</param>
        /// <param name="width">Width of the area.</param>
        /// <param name="height">Height of the area.</param>
        /// <param name="shape">Shape of the area.</param>
        public void AddFunctionalAreaLocationInfo(Coordinates offset, double width, double height, FunctionalAreaShape shape)
        {
            _functionalAreaLocationInfo = new FunctionalAreaLocationInfo(offset, width, height, shape);
        }

        #endregion
    }
}
