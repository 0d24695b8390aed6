using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Draviza.Piro.Domain.Exceptions;
using System.IO;
using System.Collections.Concurrent;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A base class derived from ModelBase that defines a plate of the robot: tip plates, fluid plates and plates for the entities like pipettes etc. all derive from this class
    /// </summary>
    [Serializable]
    public abstract class Plate : ModelBase
	{
        /// <summary>
        /// Row and column index of one position within the sorted distinct Y and X values; marked
        /// serializable because it is held in the position lookup that Clone serializes.
        /// </summary>
        [Serializable]
        private class RowColumnStore
        {
            public int Row { get; set; }

            public int Column { get; set; }
        }

        protected int _height;
		protected Arrestor _parentArrestor;
		protected BasePlate _basePlate;
		protected PlateCategory _plateCategory;
		private int _sortPosition;
		protected string _imagePath, _thumbnailPath;
		protected string _description, _manufacturer;
		protected string _displayCoordinate;
		protected Guid _guid;
		protected bool _isFavorite = true;
		protected bool _isRemovable = true;
        private AreaOrientation _plateOrientation;
        private VerticalOrientation _verticalDirection;
        private HorizontalOrientation _horizontalDirection;
	    private PlateLabelingInfo _plateLabelingInfo;
        private bool _keepPositionOrdering;

        private PlateLabelingStrategy _plateLabelingStrategy = PlateLabelingStrategy.None;
	    private Coordinates3D _positionOffset = new Coordinates3D(0, 0, 0);

        private RegularityType _regularity = RegularityType.Asymetrical;
        /// <summary>
        /// Stays -1 until Regularity is set to Regular; Rows throws before then, so -1 is never
        /// returned.
        /// </summary>
        private int _countRows = -1;
        private int _countColumns = -1;
        private bool _isRegularityCalculated;
        /// <summary>
        /// Outer index is the row (sorted distinct Y), inner index is the column (sorted distinct
        /// X); grid cells with no position hold null.
        /// </summary>
        private List<List<Position>> _rowColumnToPositionMap = new List<List<Position>>();
        /// <summary>
        /// Reverse of the grid map. Keyed by Position, so lookups depend on Position equality and
        /// hashing.
        /// </summary>
        private Dictionary<Position, RowColumnStore> _positionToRowColumInfo = new Dictionary<Position, RowColumnStore>();
        private string _plateId = String.Empty;
        private bool _isActive = true;

        /// <summary>
        /// Gets or sets the adapter ID on which a plate was placed last time. The value is updated after checking the 
        /// plate ID with the barcode scanner plugin.
        /// </summary>
        public string AdapterID { get; set; }

        /// <summary>
        /// Gets or sets the rack ID on which a plate was placed last time. The value is updated after checking the 
        /// plate ID with the barcode scanner plugin.
        /// </summary>
        public string RackID { get; set; }
        /// <summary>
        /// List of all positions available on this plate. This list holds the actual implementation
        /// </summary>
        protected readonly List<Position> _positions = new List<Position>();
		/// <summary>
		/// List of all arrestors available on this plate. This list holds the actual implementation
		/// </summary>
		protected readonly List<Arrestor> _arrestors = new List<Arrestor>();
		/// <summary>
		/// List of all boundaries, i.e. height borders of this plate. This list holds the actual implementation
		/// </summary>
		protected readonly List<Coordinates> _boundaries = new List<Coordinates>();

	    /// <summary>
	    /// A HashSet, so adding the same arrestor id twice keeps one entry and the ids come back in
	    /// no fixed order.
	    /// </summary>
	    private readonly HashSet<int> _invalidArrestors = new HashSet<int>();


	    /// <summary>
        /// Protected internal constructor. Ensures that plates can only be created within the context of where
        /// they should be instantiated. Mostly in the Domain-Layer
        /// </summary>
        internal Plate(IEnumerable<Coordinates> boundaries)
        {
            if (boundaries == null)
                throw new ArgumentNullException("boundaries");
            // Count() walks the whole sequence once before AddRange walks it again, so a lazy
            // sequence is enumerated twice.
            if (boundaries.Count() < 1)
                throw new PlateValidationException("Plate has no boundaries");
            _boundaries.AddRange(boundaries);
            // Every plate starts with a fresh ObjectId; Clone assigns another one after
            // deserializing.
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets if the position ordering of the plate should be kept. This is usefull if the
        /// position sorting is done manually. If this is false then the plate does the sorting
        /// for you: <see cref="Draviza.Piro.Domain.Plate.PerformPositionSorting()"/>
        /// </summary>
        public bool KeepPositionOrdering 
        { 
            get { return _keepPositionOrdering; }
            set { _keepPositionOrdering = value;  }
        }

        /// <summary>
		/// The height of this plate. In either Z or W coordinate, depending on the robot type
		/// </summary>
		public int Height { get { return _height; } set { _height = value; } }

		/// <summary>
		/// Returns a list with available Positions on this plate
		/// </summary>
		public ReadOnlyCollection<Position> Positions { get { return _positions.AsReadOnly(); } }

		/// <summary>
		/// Virtual method used to create a new position on this plate
		/// </summary>
		/// <param name="x">x-Coordinate</param>
		/// <param name="y">y-Coordinate</param>
		/// <param name="allocation">Allocation area</param>
		/// <returns></returns>
		public virtual Position CreatePosition(int x, int y, Allocation allocation)
		{
			if (allocation == null) throw new ArgumentNullException("allocation");
			// The display label is the 1-based count after adding, so the fourth position created
			// is labelled "4" regardless of its coordinates.
			var position = new Position(this, x, y, allocation) { DisplayCoordinate = (_positions.Count() + 1).ToString() };
			_positions.Add(position);
            // Any change to the position list invalidates the row and column lookup until
            // Regularity is set to Regular again.
            _isRegularityCalculated = false;
			return position;
		}

        /// <summary>
        /// Virtual method used to create a new position on this plate
        /// </summary>
        /// <param name="x">x-Coordinate</param>
        /// <param name="y">y-Coordinate</param>
        public virtual Position CreatePosition(int x, int y)
		{
			var position = new Position(this, x, y);
			_positions.Add(position);
            _isRegularityCalculated = false;
			return position;
		}

		/// <summary>
		/// Virtual method used to remove a position from this plate
		/// </summary>
		/// <param name="position"></param>
		public virtual void RemovePosition(Position position)
		{
			_positions.Remove(position);
            _isRegularityCalculated = false;
		}

        /// <summary>
        /// Removes all positions on this plate
        /// </summary>
        public void ClearPositions()
        {
            // Both row/column lookups are emptied and the regularity flag is reset.
            _positions.Clear();
            _positionToRowColumInfo.Clear();
            _rowColumnToPositionMap.Clear();
            _isRegularityCalculated = false;
        }

	    /// <summary>
	    /// Tries to find a position by its <see cref="Draviza.Piro.Domain.Position.DisplayCoordinate"/>. This operation ignores
        /// differences in casing
	    /// </summary>
	    /// <param name="displaCoordinate"></param>
	    public virtual Position FindPositionByDisplayCoordinate(string displaCoordinate)
	    {
            // Throws NullReferenceException if the argument or any position's DisplayCoordinate is
            // null, because ToLower is called on both.
            return Positions.Where(pos => pos.DisplayCoordinate.ToLower() == displaCoordinate.ToLower()).FirstOrDefault();
	    }

		/// <summary>
		/// Gets the next position from a certain starting position on this plate. The returned position is in the specified
		/// orientation (AreaOrientation)
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public Position GetNextPosition(Position pos)
		{
			// Contains and IndexOf are both linear scans, so each step costs O(n) and walking the
			// whole plate this way costs O(n²).
			if (!_positions.Contains(pos))
				throw new ArgumentException("The position is not an element of this plate", "pos");
			// Null marks the end of the list; the order follows the last sort or the order of
			// creation.
			if (pos == _positions.Last())
				return null;
			return _positions[_positions.IndexOf(pos) + 1];
		}

		/// <summary>
		/// Gets the previous position from a certain starting position on this plate. The returned position is
		/// in the specified orientation (AreaOrientation)
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public Position GetPreviosPosition(Position pos)
		{
			if (!_positions.Contains(pos))
				throw new ArgumentException("The position is not an element of this plate", "pos");
			// Returns null at the start of the list, matching GetNextPosition at the end.
			if (pos == _positions.First())
				return null;
			return _positions[_positions.IndexOf(pos) - 1];
		}

		/// <summary>
		/// Returns a list with available Arrestors on this plate
		/// </summary>
		public ReadOnlyCollection<Arrestor> Arrestors { get { return _arrestors.AsReadOnly(); } }

		/// <summary>
		/// Creates a new arrestor
		/// </summary>
		/// <param name="x">x-Coordinate</param>
		/// <param name="y">y-Coordinate</param>
		/// <param name="arrestorType">The arrestor type</param>
		/// <returns></returns>
		public Arrestor CreateArrestor(int x, int y, ArrestorType arrestorType)
		{
			var arrestor = new Arrestor(this, x, y, arrestorType);
			_arrestors.Add(arrestor);
			return arrestor;
		}

        /// <summary>
        /// Removes all arrestors from this plate
        /// </summary>
        public void ClearArrestors()
        {
            _arrestors.Clear();
        }

		/// <summary>
		/// Removes an arrestor from this plate
		/// </summary>
		/// <param name="arrestor"></param>
		public void RemoveArrestor(Arrestor arrestor)
		{
			_arrestors.Remove(arrestor);
		}

		/// <summary>
		/// Gets or sets the parent arrestor on which this plate resides
		/// </summary>
		public Arrestor ParentArrestor { get { return _parentArrestor; } internal set { _parentArrestor = value; } }
		
		/// <summary>
		/// Gets a list with available boundaries on this plate
		/// </summary>
		public ReadOnlyCollection<Coordinates> Boundaries
		{
			get { return _boundaries.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the base plate on which this plate resides
		/// </summary>
		public BasePlate BasePlate
		{
			get { return _basePlate; }
			internal set { _basePlate = value; }
		}
		/// <summary>
		/// Gets the plate category, which can be used to do certain tasks
		/// </summary>
		public PlateCategory PlateCategory { get { return _plateCategory; } set { _plateCategory = value; } }
		
		/// <summary>
		/// Gets or sets the favorite flag of this plate, i.e if the user has marked it as favorite
		/// </summary>
		public bool IsFavorite { get { return _isFavorite; } set { _isFavorite = value; } }
		/// <summary>
		/// Gets or sets the url of an image that is shown instead of the live image. This property can be used to
		/// retrieve the alias name, or virtual path of an image resource<br/>
		/// <br/><u>Note:</u> This alias can be further mapped to a physical path using an implementation of SR.IPathMapping
		/// </summary>
		public string ImagePath { get { return _imagePath; } set { _imagePath = value; } }

        /// <summary>
        /// Gets or sets the url of an image that is used to create a thumbnail of an image. 
        /// </summary>
        public string ThumbnailPath { get { return _thumbnailPath; } set { _thumbnailPath = value; } }
		/// <summary>
		/// Gets or sets a user desciption of this plate
		/// </summary>
		public string Description { get { return _description; } set { _description = value; } }
		/// <summary>
		/// Gets or sets the name of the manucturer of this plate
		/// </summary>
		public string Manufacturer { get { return _manufacturer; } set { _manufacturer = value; } }
		/// <summary>
		/// Gets if this plate is a removeable plate or not, removable plates have <code>IsRemovable == true</code>. Adapters should
        /// set this property to <code>false</code>
		/// </summary>
		public bool IsRemovable { get { return _isRemovable; } internal set { _isRemovable = value; } }
		/// <summary>
		/// Gets a unique identification number, which identifies this particular type of plate
		/// in the database. This identification number is used many times to find a particular
		/// plate in the list of available plates in the project.
		/// </summary>
		public Guid Guid { get { return _guid; } set { _guid = value; } }


        /// <summary>
        /// These three values are set only by the three-argument PerformPositionSorting or by
        /// CopyTo, and are reused by the parameterless overload.
        /// </summary>
        public AreaOrientation PlateOrientation { get { return _plateOrientation; } }
        public VerticalOrientation VerticalDirection {get { return _verticalDirection;}}
        public HorizontalOrientation HorizontalDirection { get {return _horizontalDirection;}}


        /// <summary>
        /// Gets or sets an identifier that is set when the scanner read the barcode from an attached barcode reader. Plate identifiers
        /// are for example used for tube racks: because only the 3dSpectrum S1 has an overview camera where the user can place racks and
        /// he is able to read the barcode, and because the plate instance representing the actual rack uses the adapter as parent plate, 
        /// the association of tubes and ID has to be done using this property. <br/>
        /// PlateId could be set, for example, when <see cref="Draviza.Piro.Domain.TubeRackPlate"/> is their parent plate(<see cref="Draviza.Piro.Domain.Plate.ParentArrestor"/> property)
        /// </summary>
        public string PlateId { get { return _plateId; } set { _plateId = value; } }

        /// <summary>
        /// Gets or sets if the plate is active or not. This is in general true, but sometime a rack has been placed in an invalid way onto the
        /// adapter, which consequently causes to mark it as inactive. This will then automatically disable all tube on the rack/adapter combination
        /// </summary>
        public bool IsActive { get { return _isActive; } set { _isActive = value; } }

        /// <summary>
        /// Determines if a plate has a certain class of functional areas
        /// </summary>
        /// <typeparam name="T">The type of the functional area instance that is searched for</typeparam>
        /// <returns>Returns <code>true</code> if functional area of the specified type was found</returns>
        public bool HasFunctionalArea<T>()  where T : FunctionalArea
        {
            return Positions.Where(p => p.FunctionalArea is T).Any();
        }

        /// <summary>
        /// Performs the sorting of positions based on the specified orientation, vertical and
        /// horizontal directions. Additionally, after sorting the position with the highest
        /// order has position.sorting == 0
        /// </summary>
        /// <param name="plateOrientation"></param>
        /// <param name="verticalDirection"></param>
        /// <param name="horizontalDirection"></param>
        public void PerformPositionSorting(AreaOrientation plateOrientation, VerticalOrientation verticalDirection, HorizontalOrientation horizontalDirection)
        {
            _plateOrientation = plateOrientation;
            _verticalDirection = verticalDirection;
            _horizontalDirection = horizontalDirection;
            PositionComparer comparer = new PositionComparer(plateOrientation, verticalDirection, horizontalDirection);
            // List.Sort is not stable, so positions the comparer rates as equal may end up in any
            // order relative to each other.
            _positions.Sort(comparer);
        }

        /// <summary>
        /// Re-sorts with the orientation last passed to the other overload; before any such call
        /// the enums hold their default values.
        /// </summary>
        public void PerformPositionSorting()
        {
            var comparer = new PositionComparer(this.PlateOrientation, this.VerticalDirection, this.HorizontalDirection);
            _positions.Sort(comparer);
        }

        /// <summary>
        /// Creates a deep copy of this instance using the fastest method possible: BinaryFormatter serialization/deserialization. All instances dervived from this class MUST be marked with the
        /// <code>Serializable</code> attribute.
        /// </summary>
        /// <returns></returns>
        public virtual Plate Clone()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Serializes the whole reachable object graph, including parent arrestor and base
                // plate references, so all of it must be serializable.
                formatter.Serialize(ms, this);
                ms.Position = 0;
                object obj = null;
                obj = formatter.Deserialize(ms);
                Plate clone = obj as Plate;
                clone._isClone = true;
                // The clone needs an identity distinct from the source plate.
                clone.ObjectId = Guid.NewGuid();
                // The clone's positions also get identities distinct from the source's.
                foreach (var position in clone.Positions)
                    position.ObjectId = Guid.NewGuid();
                return clone;
            }
        }

        /// <summary>
        /// Copies the external properties of this plate to the target plate. This method will overwrite
        /// positions, boundaries, and rotation settings on the target plate
        /// </summary>
        /// <param name="target"></param>
        public virtual void CopyTo(Plate target)
        {
			if (target == null)
				throw new ArgumentNullException("target");

            target.Guid = Guid;
            target.DisplayName = DisplayName;
            target.Manufacturer = Manufacturer;
            target.ImagePath = ImagePath;
            target.ThumbnailPath = ThumbnailPath;
            target.PlateLabelingStrategy = PlateLabelingStrategy;
		    target.PlateLabelingInfo = PlateLabelingInfo;
            target.IsFavorite = IsFavorite;
            target.PlateCategory = PlateCategory;
			target._isRemovable = _isRemovable;
			target._isActive = _isActive;
            // Clearing first makes the target's arrestors and positions an exact copy rather than
            // a merge.
            target.ClearArrestors();
            target.ClearPositions();
            foreach (var arrestor in Arrestors)
            {
                target.CreateArrestor(arrestor.Coordinates.X, arrestor.Coordinates.Y, arrestor.ArrestorType);
            }
            foreach (var position in Positions)
            {
                // The two-argument CreatePosition is used, so no allocation is passed and the
                // generated label is overwritten on the next line.
                var newPosition = target.CreatePosition(position.Coordinates.X, position.Coordinates.Y);
                newPosition.DisplayCoordinate = position.DisplayCoordinate;
			    if (position.FunctionalAreaLocationInfo != null)
			    {

                    // Same reference as the source, so the source and target positions share this
                    // object.
                    newPosition.FunctionalAreaLocationInfo = position.FunctionalAreaLocationInfo;
			    }
                newPosition.PositionLabelingInfo = position.PositionLabelingInfo;
                newPosition.InternalId = position.InternalId;
			    // Offset is rebuilt as a new Coordinates3D so the target does not share the
			    // source's offset instance.
			    newPosition.Offset = new Coordinates3D(position.Offset.X, position.Offset.Y, position.Offset.Z);
            }
            // Must run after the positions are recreated, because setting Regular builds the grid
            // from the target's current positions.
            target.Regularity = Regularity;
            target._sortPosition = _sortPosition;
            target._plateOrientation = PlateOrientation;
            target._verticalDirection = VerticalDirection;
            target._horizontalDirection = HorizontalDirection;
            target._keepPositionOrdering = KeepPositionOrdering;

            target.PlateId = PlateId;
            // Adds to the target's existing set without clearing it, so ids the target already
            // held stay in it.
            target.AddInvalidArrestorRange(InvalidArrestorIds);

            target.Description = Description;
        }

        /// <summary>
        /// Performans a certain copy operation that instructs the plate to copy all function attributes to the target instance.
        /// </summary>
        /// <param name="target"></param>
        public virtual void CopyReadWriteProperties(Plate target)
        {
            //I don't see another way of ensuring that certain readonly properties
            //can be applied when overwriting an existing instance of a domain object
            //instance and it's not worth the time to implement a comparison process.
            target.PlateId = PlateId;
        }

        /// <summary>
		/// Gets or sets an arbitrary display coordinate
		/// </summary>
		public string DisplayCoordinate
		{
			get { return _displayCoordinate; }
			set { _displayCoordinate = value; }
		}

        public virtual string DisplayCoordinateAndName
        {
            get
            {
                // With DisplayCoordinate "3" and DisplayName "Rack", this yields "3. Rack".
                return _displayCoordinate + ". " + DisplayName;
            }
        }

        /// <summary>
        /// Gets the global coordinates, which is the concatenation of all parent plates OID property values. This
        /// property is therefore only valid when executed in the context of getting the global collection containig
        /// all plates that have a position
        /// </summary>
        public Coordinates GlobalCoordinates
        {
            // Throws NullReferenceException when the plate has no parent arrestor.
            get { return new Coordinates(ParentArrestor.Coordinates.X, ParentArrestor.Coordinates.Y); }
        }

        /// <summary>
        /// Gets the next free position on this plate. Call it once and set a functional area to the returned
        /// position and never call it again until you set an element to the record position
        /// </summary>
        /// <returns></returns>
        public Position GetNextFreePosition()
        {
            // Locking only helps against code that also locks _positions; CreatePosition,
            // RemovePosition and the sort do not take this lock.
            lock (_positions)
            {
                foreach (var p in Positions)
                {
                    // A position is free when it has no functional area; the first free one in
                    // list order is returned.
                    if (p.FunctionalArea == null)
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns up to positionCount free positions in list order; fewer when the plate has fewer
        /// free, and none when positionCount is 0 or below.
        /// </summary>
        public ReadOnlyCollection<Position> GetNextFreePositions(int positionCount)
        {
            List<Position> result = new List<Position>();

            lock (_positions)
            {
                foreach (var p in Positions)
                {
                    if (p.FunctionalArea == null)
                    {
                        result.Add(p);
                        // The equality test is reached only after an Add, so a count of zero or
                        // less never matches and every free position is returned.
                        if (result.Count == positionCount)
                            break;
                    }
                }
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// Gets a list of positions starting from the specified position to the end of a plate. This method won't continue on the next foil
        /// after finishing the currently selected foil, thus it is a plate specific method
        /// </summary>
        /// <param name="startPosition"></param>
        /// <param name="positionCount"></param>
        /// <param name="positionsToIgnore"></param>
        /// <returns></returns>
        public ReadOnlyCollection<Position> GetNextFreePositions(Position startPosition, int positionCount, IEnumerable<Position> positionsToIgnore = null)
        {
            bool startFound = false;
            
            List<Position> result = new List<Position>();
            lock (_positions)
            {
                foreach (var p in Positions)
                {
                    if (!startFound)
                    {
                        // The start position itself is never included, and nothing is returned if
                        // it is not on this plate.
                        if (p == startPosition)
                        {
                            startFound = true;
                        }
                    }
                    else
                    {
                        // Positions listed in positionsToIgnore count as free even if occupied,
                        // which lets a copy reuse its own source positions.
                        if (p.FunctionalArea == null || (positionsToIgnore != null && positionsToIgnore.Contains(p)))
                        {
                            result.Add(p);
                            // This check runs only after an Add, so a count of zero or less still
                            // returns one position if any qualifies.
                            if (result.Count >= positionCount)
                                break;
                        }
                    }
                }
            }

            return result.AsReadOnly();
        }

        public ReadOnlyCollection<Position> GetNextFreePositionsIncludingStartPosition(Position startPosition, int positionCount)
        {
            bool startFound = false;

            List<Position> result = new List<Position>();
            lock (_positions)
            {
                foreach (var p in Positions)
                {
                    if (!startFound)
                    {
                        if (p == startPosition)
                        {
                            startFound = true;
                            // Unlike GetNextFreePositions, the start position is included when it
                            // is free; an occupied start is skipped and the search continues after
                            // it.
                            if (p.FunctionalArea == null)
                            {
                                result.Add(p);
                                if (result.Count >= positionCount)
                                    break;
                            }
                        }
                    }
                    else
                    {
                        if (p.FunctionalArea == null)
                        {
                            result.Add(p);
                            if (result.Count >= positionCount)
                                break;
                        }
                    }
                }
            }

            return result.AsReadOnly();
        }

        /// <summary>
        /// Searches for the next available position in the specified orientation. This is useful for example in the
        /// Layout Editor when you are aligning items in a certain orientation.
        /// </summary>
        /// <param name="originator"></param>
        /// <param name="orientation"></param>
        /// <returns></returns>
        public virtual Position FindNearestPosition(Position originator, Orientation orientation)
        {
            Position found = null;
            double? previousDist = null;
            lock (_positions)
            {
                foreach (var position in Positions)
                {
                    if (position != originator)
                    {
                        // Only positions strictly on the requested side count; Up means a smaller
                        // Y, Down a larger Y.
                        if (orientation == Orientation.Left && position.GlobalCoordinates.X >= originator.GlobalCoordinates.X)
                            continue;
                        if (orientation == Orientation.Right && position.GlobalCoordinates.X <= originator.GlobalCoordinates.X)
                            continue;
                        if (orientation == Orientation.Up && position.GlobalCoordinates.Y >= originator.GlobalCoordinates.Y)
                            continue;
                        if (orientation == Orientation.Down && position.GlobalCoordinates.Y <= originator.GlobalCoordinates.Y)
                            continue;
                        double deltaX = position.GlobalCoordinates.X - originator.GlobalCoordinates.X;
                        double deltaY = position.GlobalCoordinates.Y - originator.GlobalCoordinates.Y;
                        double dist = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                        // Strict comparison, so among positions at equal distance the first in
                        // list order wins.
                        if (previousDist.HasValue && dist >= previousDist)
                            continue;
                        previousDist = dist;
                        found = position;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Gets the position that contains a certain internal id. If is usefull when
        /// calculating positions in projection routines
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Position GetPositionForInternalId(int id)
        {
            Position pos = null;
            lock (_positions)
            {
                // Internal ids are not enforced as unique; the first match in list order is
                // returned.
                pos = Positions.Where(position => position.InternalId == id).FirstOrDefault();
            }
            return pos;
        }
        /// <summary>
        /// Gets or sets the plat labeling info. This is usefull when a certain plate is in the DAL and the user changes
        /// the resolution on the Info Tab. Then we want to be able to keep all this data. Additionally, when the user clicks a
        /// labeling button then the info is maintained depending on the plate's actual setting.
        /// </summary>
        public PlateLabelingInfo PlateLabelingInfo
        {
            get { return _plateLabelingInfo; }
            set { _plateLabelingInfo = value; }
        }

	    public Coordinates LowestUpperBoundary
	    {
            // Boundaries are read by fixed index: 0 upper, 1 right, 2 lower, 3 left. The
            // constructor only requires one boundary, so fewer than four makes the others throw
            // ArgumentOutOfRangeException.
            get { return _boundaries[0]; }
	    }

        public Coordinates LowestLeftBoundary
        {
            get { return _boundaries[3]; }
        }

        public Coordinates LowestRightBoundary
        {
            get { return _boundaries[1]; }
        }

        public Coordinates LowestLowerBoundary
        {
            get { return _boundaries[2]; }
        }

        /// <summary>
        /// Gets or sets the current well plate labeling strategy. This enum determines how the labeling of a well plate happens in the
        /// layout editor. Usually, well plates are first labeled in horizontal direction on the base plate then in vertical direction. 
        /// This results in a different labeling depending the AreaOrientation of a well plate: if we then want to labeling in textual form
        /// what happened, we can use this propterty to determine how the labeling was done instead of just guessing it
        /// </summary>
        public PlateLabelingStrategy PlateLabelingStrategy
        {
            get { return _plateLabelingStrategy; }
            set { _plateLabelingStrategy = value; }
        }

        /// <summary>
        /// Gets or sets the regularity of the plate. This should be set to <code>regular</code>, if the plate is a regular
        /// grid like structure that is only composed of rows and columns. <br/>
        /// <br/>
        /// Note: when setting this property, each position in the position list must return valid values for
        /// Position.Coordinates.X and Position.Coordinates.Y.
        /// </summary>
        public RegularityType Regularity
        {
            get { return _regularity; }
            set
            {
                // Setting any other value leaves the previously built grid and the calculated flag
                // as they were.
                _regularity = value;
                if (_regularity == RegularityType.Regular)
                {
                    //pre-calculate the regularity values
                    List<int> rows = new List<int>();
                    List<int> cols = new List<int>();
                    foreach (var pos in Positions)
                    {
                        // Every distinct Y is a row and every distinct X a column. Positions at
                        // (10,5), (20,5) and (10,8) give 2 rows and 2 columns, and cell [1][1]
                        // stays null.
                        if (!rows.Contains(pos.Coordinates.Y))
                            rows.Add(pos.Coordinates.Y);
                        if (!cols.Contains(pos.Coordinates.X))
                            cols.Add(pos.Coordinates.X);
                    }
                    _countRows = rows.Count;
                    _countColumns = cols.Count;
                    // Sorting after counting gives row 0 the smallest Y and column 0 the smallest
                    // X, independent of the position list order.
                    rows.Sort();
                    cols.Sort();
                    _rowColumnToPositionMap.Clear();
                    for (int i = 0; i < _countRows; i++)
                    {
                        _rowColumnToPositionMap.Add(new List<Position>(_countColumns));
                        for (int j = 0; j < _countColumns; j++)
                        {
                            _rowColumnToPositionMap[i].Add(null);
                        }
                    }
                    _positionToRowColumInfo.Clear();

                    foreach (var pos in Positions)
                    {
                        var info = new RowColumnStore();
                        info.Row = rows.IndexOf(pos.Coordinates.Y);
                        info.Column = cols.IndexOf(pos.Coordinates.X);
                        // Dictionary.Add throws ArgumentException if the same position occurs
                        // twice in the list.
                        _positionToRowColumInfo.Add(pos, info);
                        // Two positions with the same X and Y share a cell; the later one in list
                        // order wins.
                        _rowColumnToPositionMap[info.Row][info.Column] = pos;
                    }
                    _isRegularityCalculated = true;
                }
            }
        }

        /// <summary>
        /// Gets the amount of rows. This is a valid information only when <code>Regularity == true</code>, otherwise
        /// calling this property results in a throw of an exception
        /// </summary>
        public int Rows
        {
            get
            {
                if (!_isRegularityCalculated)
                    throw new NotSupportedException("Only possible on regular plates");
                return _countRows;
            }
        }

        /// <summary>
        /// Returns the amout of columns. This is a valid information only when <code>Regularity == true</code>, otherwise
        /// calling this property results in a throw of an exception
        /// </summary>
        public int Columns
        {
            get
            {
                if (!_isRegularityCalculated)
                    throw new NotSupportedException("Only possible on regular plates");
                return _countColumns;
            }
        }

		public int SortPosition
		{
			get { return _sortPosition; }
			set { _sortPosition = value; }
		}

        /// <summary>
        /// Ismpossible to optimize -> with a autogrow array it runs in O(n), with this impl. it runs in O(1)
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public Position GetPositionAt(int row, int column)
        {
            // Negative indexes are not caught by the bounds checks but make List throw
            // ArgumentOutOfRangeException, which the catch turns into null.
            if (!_isRegularityCalculated)
                throw new NotSupportedException("Only possible on regular plates");
            try
            {
                if (row >= _rowColumnToPositionMap.Count)
                    return null;
                if (column >= _rowColumnToPositionMap[row].Count)
                    return null;
                return _rowColumnToPositionMap[row][column];
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        public int GetRowOf(Position pos)
        {
            if (!_isRegularityCalculated)
                throw new InvalidOperationException("Only possible on regular plates");

            try
            {
                // A position not part of the grid yields -1 instead of throwing.
                return _positionToRowColumInfo[pos].Row;
            }
            catch (KeyNotFoundException)
            {
                return -1;
            }
        }

        public int GetColumnOf(Position pos)
        {
            if (!_isRegularityCalculated)
                throw new InvalidOperationException("Only possible on regular plates");

            try
            {
                return _positionToRowColumInfo[pos].Column;
            }
            catch (KeyNotFoundException)
            {
                return -1;
            }
        }


        /// <summary>
        /// Checks whether the shape of sourcePositions, anchored so the first source position lands
        /// on targetPosition, fits this plate's grid. Both plates must be Regular and all sources
        /// on one plate.
        /// </summary>
        public bool IsFormCopyPossible(IEnumerable<Position> sourcePositions, Position targetPosition, bool allowOverwrite = false)
        {
            //first step, check how many plates the sourcePositions are on. Must be on exacty one plate or we can't proceed
            Dictionary<Plate, bool> parentPlates = new Dictionary<Plate, bool>();
            // An empty source set gives zero parent plates and therefore false.
            foreach (var pos in sourcePositions)
            {
                if (!parentPlates.ContainsKey(pos.Plate))
                {
                    parentPlates.Add(pos.Plate, true);
                }
            }
            if (parentPlates.Keys.Count != 1)
                return false;

            Plate foundParentPlate = parentPlates.Keys.First();
            Plate targetPlate = this;

            bool isPossible = false;

            if (foundParentPlate != null && foundParentPlate.Regularity == RegularityType.Regular && targetPlate.Regularity == RegularityType.Regular)
            {
                isPossible = true;

                //Now we have to test if the source positions snapshot can be copied at the given target location
                int deltaX = targetPlate.GetRowOf(targetPosition) - foundParentPlate.GetRowOf(sourcePositions.First());
                int deltaY = targetPlate.GetColumnOf(targetPosition) - foundParentPlate.GetColumnOf(sourcePositions.First());

                foreach (var pos in sourcePositions)
                {
                    // If targetPosition is not in this plate's grid, GetRowOf returns -1 and the
                    // offsets are computed from -1, so the shape is placed shifted.
                    var testPos = targetPlate.GetPositionAt(foundParentPlate.GetRowOf(pos) + deltaX, foundParentPlate.GetColumnOf(pos) + deltaY);
                    if (testPos == null)
                    {
                        isPossible = false;
                        break;
                    }
                    //this is the case when we just want to overwrite the current position only
                    if (this.BasePlate.Robot.Project.FindFunctionalAreaForPosition(testPos) != null && !allowOverwrite)
                    {
                        isPossible = false;
                        break;
                    }

                    //now check if we are overwriting one of the initial source positions
                    if(this.BasePlate.Robot.Project.FindFunctionalAreaForPosition(testPos) != null)
                    {
                        if(allowOverwrite && !sourcePositions.Contains(testPos))
                        {
                         isPossible = false;
                         break;   
                        }
                    }
                }
            }

            return isPossible;
        }


        /// <summary>
        /// Calculates positions on "this" plate for a certain source positions snapshot based on a taregt position
        /// </summary>
        /// <param name="sourcePositions"></param>
        /// <param name="targetPosition"></param>
        /// <param name="allowOverwrite">Determines if overwriting the source positions snapshot is allowed</param>
        /// <returns></returns>
        public ReadOnlyCollection<Position> GetPositionsOnPlateForSourcePositionShape(IEnumerable<Position> sourcePositions, Position targetPosition, bool allowOverwrite = false)
        {
            //first step, check how many plates the sourcePositions are on. Must be on exacty one plate or we can't proceed
            Dictionary<Plate, bool> parentPlates = new Dictionary<Plate, bool>();
            List<Position> result = new List<Position>();
            foreach (var pos in sourcePositions)
            {
                if (!parentPlates.ContainsKey(pos.Plate))
                {
                    parentPlates.Add(pos.Plate, true);
                }
            }
            if (parentPlates.Keys.Count != 1)
                return result.AsReadOnly();

            Plate foundParentPlate = parentPlates.Keys.First();
            Plate targetPlate = this;

            bool isPossible = false;
            if (foundParentPlate != null && foundParentPlate.Regularity == RegularityType.Regular && targetPlate.Regularity == RegularityType.Regular)
            {
                isPossible = true;

                //Now we have to test if the source positions snapshot can be copied at the given target location
                int deltaX = targetPlate.GetRowOf(targetPosition) - foundParentPlate.GetRowOf(sourcePositions.First());
                int deltaY = targetPlate.GetColumnOf(targetPosition) - foundParentPlate.GetColumnOf(sourcePositions.First());

                foreach (var pos in sourcePositions)
                {
                    var testPos = targetPlate.GetPositionAt(foundParentPlate.GetRowOf(pos) + deltaX, foundParentPlate.GetColumnOf(pos) + deltaY);
                    if (testPos == null)
                    {
                        isPossible = false;
                        result.Clear();
                        break;
                    }
                    //this is the case when we just want to overwrite the current position only
                    if (this.BasePlate.Robot.Project.FindFunctionalAreaForPosition(testPos) != null && !allowOverwrite)
                    {
                        result.Clear();
                        isPossible = false;
                        break;
                    }

                    //now check if we are overwriting one of the initial source positions
                    if (this.BasePlate.Robot.Project.FindFunctionalAreaForPosition(testPos) != null)
                    {
                        if (allowOverwrite && !sourcePositions.Contains(testPos))
                        {
                            result.Clear();
                            isPossible = false;
                            break;
                        }
                    }

                    
                    // Target positions are added in source order, so result[i] corresponds to the
                    // i-th source position.
                    result.Add(testPos);
                }
            }
            // If the shape does not fit, it falls back to the target position plus the free
            // positions after it in list order, with the source positions counted as free when
            // overwriting is allowed.
            if (!isPossible)
            {
                //Form copy is not allowed, so the only possibility is to fill up available positions until we reach the requirement of positions
                result.Add(targetPosition);
                // sourcePositions is enumerated again here and below, so a lazy sequence must
                // produce the same items each time.
                if(sourcePositions.Count() > 1)
                    result.AddRange(GetNextFreePositions(targetPosition, sourcePositions.Count() - 1, allowOverwrite ? sourcePositions : null));
            }

            //At the end, we must have exactly the same in positions
            if (result.Count != sourcePositions.Count())
                return (new List<Position>()).AsReadOnly();

            return result.AsReadOnly();
        }

	    /// <summary>
	    /// Gets the position offset on this plate. This will uniformly move all positions on this plate by
	    /// a certain offset. This is usefull when you calibrate or fine tune the robot's needle movements 
	    /// </summary>
	    public Coordinates3D PositionOffset
	    {
	        // No setter here; the offset is changed only through the instance itself, which the
	        // class creates as (0, 0, 0).
	        get { return _positionOffset; }
	    }

        /// <summary>
        /// Gets if the plate offset has been modified or not(this is the case when the user used the teaching capabilities
        /// of the robot
        /// </summary>
        public bool IsOffsetModified
        {
            get
            {
                // A non-zero value on any axis counts as modified.
                if (_positionOffset.X != 0 || _positionOffset.Y != 0 || _positionOffset.Z != 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Tries to find a position that mathes the specified display coordinate. The test ignores the case of the strings
        /// </summary>
        /// <param name="displayCoordinate"></param>
        /// <returns></returns>
        public Position GetPositionForDisplayCoordinate(string displayCoordinate)
        {
            foreach (var position in Positions)
            {
                if (position.DisplayCoordinate.ToLower() == displayCoordinate.ToLower())
                    return position;
            }
            return null;
        }

        /// <summary>
        /// Gets a list of arrestor identifiers that should be skipped for calculations
        /// </summary>
	    public ReadOnlyCollection<int> InvalidArrestorIds
	    {
            // Returns a snapshot copy; later changes to the set do not show up in a list obtained
            // earlier.
            get { return _invalidArrestors.ToList().AsReadOnly(); }
	    }

        /// <summary>
        /// Adds an invalid arrestor identifier for skipping in calculations
        /// </summary>
        /// <param name="arrestorId"></param>
	    public void AddInvalidArrestor(int arrestorId)
	    {
	        _invalidArrestors.Add(arrestorId);
	    }

        /// <summary>
        /// Adds a range of arrestor ids that should be skipped in calculations
        /// </summary>
        /// <param name="arrestorIdRange"></param>
        public void AddInvalidArrestorRange(IEnumerable<int> arrestorIdRange)
        {
            foreach (var arr in arrestorIdRange)
            {
                _invalidArrestors.Add(arr);
            }
        }

        /// <summary>
        /// Clears all arrestor positions in the InvalidArrestorIds list
        /// </summary>
        public void ClearInvalidArrestorIds()
        {
            _invalidArrestors.Clear();
        }

        /// <summary>
        /// Removes an arrestor id from the InvalidArrestorIds list
        /// </summary>
        /// <param name="arrestorId"></param>
        public void RemoveInvalidArrestorId(int arrestorId)
        {
            _invalidArrestors.Remove(arrestorId);
        }
	}
}
