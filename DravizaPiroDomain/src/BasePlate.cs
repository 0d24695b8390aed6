/*
 * Models a robot deck: boundary points, arrestors that plates sit on, the plates themselves and
 * rectangular unusable areas. Arrestors are numbered in pairs that share a display number, and
 * GetReferencePoint assumes the reference point comes first in each pair. Only reference-point
 * arrestors can carry a plate, and a plate is found on its arrestor by matching display numbers.
 * Adding, moving and removing plates can run optional rule objects, and the overloads without
 * explicit rules read them from the robot's project, so they need Robot.Project set. Search
 * methods map coordinates to arrestors or positions, and tip and well state can be restored or
 * reset in bulk; Clone and CopyTo share arrestor and plate objects, while CloneNoRef clones them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Draviza.Piro.Domain
{
	using Exceptions;

	/// <summary>
	/// Defines a base plate.
	/// </summary>
	[Serializable]
	public class BasePlate : ModelBase
	{
		/// <summary>
		/// Owning robot; its Project supplies the add and remove rule sets used by the overloads
		/// that take no explicit rules.
		/// </summary>
		private readonly Robot _robot;
		/// <summary>
		/// Order matters here. The index decides each new arrestor's display number in
		/// CreateArrestor, GetReferencePoint reads even indexes, and ReferenceArrestor is index 0.
		/// </summary>
		private readonly List<Arrestor> _arrestors = new List<Arrestor>();
		/// <summary>
		/// Deck outline points; Width reads indexes 0 and 1, and Height reads indexes 0 and 3.
		/// </summary>
		private readonly List<Coordinates> _boundaries = new List<Coordinates>();
		private readonly List<Plate> _plates = new List<Plate>();
		/// <summary>
		/// Rectangles in which positions count as unreachable; see IsReachable.
		/// </summary>
		private readonly List<UnusableArea> _unusableArea = new List<UnusableArea>();

		/// <summary>
		/// Copies the boundary points into its own list, so later changes to the caller's list do
		/// not reach this instance. Each instance gets a fresh ObjectId.
		/// </summary>
		internal BasePlate(Robot robot, List<Coordinates> boundaries)
		{
			if (robot == null)
				throw new ArgumentNullException("robot");

			if (boundaries == null)
				throw new ArgumentNullException("boundaries");

			if (boundaries.Count < 1)
				throw new PlateValidationException("Plate has no boundaries");

			_robot = robot;
			_boundaries.AddRange(boundaries);

			ObjectId = Guid.NewGuid();
		}

		public Robot Robot
		{
			get
			{
				return _robot;
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<Coordinates> Boundaries
		{
			get { return _boundaries.AsReadOnly(); }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<Arrestor> Arrestors
		{
			get { return _arrestors.AsReadOnly(); }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<Plate> Plates
		{
			get { return _plates.AsReadOnly(); }
		}

		/// <summary>
		/// Appends a new arrestor. Reference points get diameter 4000 and all other types get 2000.
		/// </summary>
		public Arrestor CreateArrestor(Int32 positionX, Int32 positionY, ArrestorType arrestorType)
		{
			var plate = new Arrestor(this, positionX, positionY, arrestorType);

			if (arrestorType == ArrestorType.ReferencePoint)
			{
				plate.Diameter = 4000;
			}
			else
			{
				plate.Diameter = 2000;
			}

			// Integer division numbers arrestors in pairs: with 0 or 1 arrestors present the new
			// one gets "1", and with 2 or 3 present it gets "2". Plates find their arrestor
			// through this string.
			plate.DisplayCoordinate = (_arrestors.Count / 2 + 1).ToString(CultureInfo.InvariantCulture);
			_arrestors.Add(plate);

			return plate;
		}

		/// <summary>
		/// Only drops the arrestor from the list; plates whose ParentArrestor is this arrestor stay
		/// where they are.
		/// </summary>
		public void RemoveArrestor(Arrestor arrestor)
		{
			_arrestors.Remove(arrestor);
		}

		/// <summary>
		/// Returns null for non-reference arrestors. Otherwise returns the first plate whose parent
		/// arrestor has the same display number, so the match is by number, not by object identity.
		/// </summary>
		public Plate GetPlateOnArrestor(Arrestor arrestor)
		{
			if (arrestor.ArrestorType != ArrestorType.ReferencePoint)
				return null;

			return _plates.FirstOrDefault(plate => plate.ParentArrestor.DisplayCoordinate == arrestor.DisplayCoordinate);
		}

		public Plate GetPlateOnReferencePoint(Int32 index)
		{
			return GetPlateOnArrestor(GetReferencePoint(index));
		}


		/// <summary>
		/// Takes the arrestor at index*2, so index 1 gives Arrestors[2]. An index past the end of
		/// the list throws ArgumentOutOfRangeException.
		/// </summary>
		public Arrestor GetReferencePoint(Int32 index)
		{
			return Arrestors[index * 2];
		}


		/// <summary>
		/// Uses the project's add rules and throws when the robot has no project.
		/// </summary>
		public virtual Boolean IsAddPlatePossible(Plate plate, Arrestor parentArrestor)
		{
			if (Robot.Project == null)
				throw new InvalidOperationException("Project is null");

			return IsAddPlatePossible(plate, parentArrestor, Robot.Project.AddPlateRules);
		}

		/// <summary>
		/// Non-reference arrestors are always refused. With a rule set, the decision is left
		/// entirely to it; without one, the arrestor is free when no plate holds its display
		/// number.
		/// </summary>
		public virtual Boolean IsAddPlatePossible(Plate plate, Arrestor parentArrestor, IAddPlateRules addPlateRules)
		{
			if (plate == null)
				throw new ArgumentNullException("plate");

			if (parentArrestor == null)
				throw new ArgumentNullException("parentArrestor");

			if (parentArrestor.ArrestorType != ArrestorType.ReferencePoint)
				return false;

			if (addPlateRules != null)
			{
				return addPlateRules.IsAddPlatePossible(this, plate, parentArrestor);
			}

			return GetPlateOnArrestor(parentArrestor) == null;
		}


		/// <summary>
		/// Same as the three-argument overload with the project's rules; throws when the robot has
		/// no project.
		/// </summary>
		public virtual void AddPlate(Plate plateToAdd, Arrestor parentArrestor)
		{
			if (Robot.Project == null)
				throw new InvalidOperationException("Project is null");

			AddPlate(plateToAdd, parentArrestor, this.Robot.Project.AddPlateRules);
		}

		/// <summary>
		/// Validates the plate, links it to the arrestor and to this base plate, and stores it.
		/// Only then does the rule set run its extra logic, so the rules already see the plate in
		/// Plates. Occupancy is not checked here; IsAddPlatePossible is the query for that.
		/// </summary>
		public virtual void AddPlate(Plate plateToAdd, Arrestor parentArrestor, IAddPlateRules addPlateRules)
		{
			if (plateToAdd == null)
				throw new ArgumentNullException("plateToAdd");

			if (plateToAdd.Arrestors.Count == 0)
				throw new PlateValidationException("Plate has no arrestors");

			if (plateToAdd.Positions.Count == 0)
				throw new PlateValidationException("Plate has no positions");

			if (plateToAdd.Boundaries.Count == 0)
				throw new PlateValidationException("Plate has no boundaries");

			if (parentArrestor == null)
				throw new ArgumentNullException("parentArrestor");

			if (parentArrestor.ArrestorType != ArrestorType.ReferencePoint)
			{
				throw new ArgumentException("Arrestor must be of type 'ReferencePoint'");
			}

			if (!Arrestors.Contains(parentArrestor))
			{
				throw new ArgumentException("Parent arrestor must be on the base plate");
			}

			// The display number is copied from the arrestor so that GetPlateOnArrestor and
			// GetPositionForWellName can find the plate by that number.
			plateToAdd.ParentArrestor = parentArrestor;
			plateToAdd.DisplayCoordinate = parentArrestor.DisplayCoordinate;
			plateToAdd.BasePlate = this;
			_plates.Add(plateToAdd);

			if (addPlateRules != null)
				addPlateRules.PerformAddPlateLogic(this, plateToAdd, parentArrestor);
		}

		/// <summary>
		/// Rebinds an already placed plate to another reference point. The plate stays in the list,
		/// and only its arrestor and display number change. The check uses the project's add rules,
		/// so a missing project throws InvalidOperationException.
		/// </summary>
		public virtual void MovePlate(Plate plateToMove, Arrestor newArrestor)
		{
			if (plateToMove == null)
				throw new ArgumentNullException("plateToMove");

			if (newArrestor == null)
				throw new ArgumentNullException("newArrestor");

			if (plateToMove.ParentArrestor == null)
			{
				throw new PlateValidationException("Plate is not already on base plate");
			}

			if (newArrestor.ArrestorType != ArrestorType.ReferencePoint)
			{
				throw new ArgumentException("Arrestor must be of type 'ReferencePoint'");
			}

			if (!IsAddPlatePossible(plateToMove, newArrestor))
				throw new PlateValidationException("Unable to put plate on arrestor");

			plateToMove.ParentArrestor = newArrestor;
			plateToMove.DisplayCoordinate = newArrestor.DisplayCoordinate;
		}

		/// <summary>
		/// Unlike the add path, removal always needs a rule set; this form reads it from the
		/// project.
		/// </summary>
		public virtual Boolean IsRemovePlatePossible(Plate plate)
		{
			if (plate == null)
				throw new ArgumentNullException("plate");

			if (Robot.Project == null)
				throw new InvalidOperationException("Project is null");

			var removePlateRules = Robot.Project.RemovePlateRules;

			return IsRemovePlatePossible(plate, removePlateRules);
		}

		public virtual Boolean IsRemovePlatePossible(Plate plate, IRemovePlateRules removePlateRules)
		{
			if (plate == null)
				throw new ArgumentNullException("plate");

			if (removePlateRules == null)
				throw new ArgumentNullException("removePlateRules");

			return removePlateRules.IsRemovePlatePossible(this, plate);
		}

		/// <summary>
		/// The rule set runs before the plate leaves the list, so the rules still see it in Plates.
		/// With no rule set, the plate is simply removed.
		/// </summary>
		public virtual void RemovePlate(Plate plate, IRemovePlateRules removePlateRules)
		{
			if (removePlateRules != null)
				removePlateRules.PerformRemovePlateLogic(this, plate);
			
			_plates.Remove(plate);
		}

		public virtual void RemovePlate(Plate plate)
		{
			if (Robot.Project == null)
				throw new InvalidOperationException("Project is null");

			var removePlateRules = Robot.Project.RemovePlateRules;
			RemovePlate(plate, removePlateRules);
		}

		/// <summary>
		/// Collects every position of every plate whose deck point lies inside the rectangle
		/// spanned by the two corners, bounds included. Each plate must have a ParentArrestor.
		/// </summary>
		public virtual System.Collections.ObjectModel.ReadOnlyCollection<Position> FindPositionsInCoordinateRange(Coordinates coordinate1,
																		 Coordinates coordinate2)
		{
			if (coordinate1 == null)
				throw new ArgumentNullException("coordinate1");

			if (coordinate2 == null)
				throw new ArgumentNullException("coordinate2");

			Int32 x;

			// The corners are ordered per axis by swapping them in place, which changes the
			// caller's objects. Passing (500, 100) and (200, 300) leaves coordinate1 at (200, 100)
			// and coordinate2 at (500, 300).
			if (coordinate1.X > coordinate2.X)
			{
				x = coordinate1.X;
				coordinate1.X = coordinate2.X;
				coordinate2.X = x;
			}

			Int32 y;

			if (coordinate1.Y > coordinate2.Y)
			{
				y = coordinate1.Y;
				coordinate1.Y = coordinate2.Y;
				coordinate2.Y = y;
			}

			List<Position> positions = new List<Position>();

			foreach (Plate plate in Plates)
			{
				// Position coordinates are treated as relative to the parent arrestor, so the
				// arrestor's coordinates are added: an arrestor at (1000, 2000) and a position at
				// (50, 60) give (1050, 2060).
				var parentArrestorX = plate.ParentArrestor.Coordinates.X;
				var parentArrestorY = plate.ParentArrestor.Coordinates.Y;

				foreach (Position position in plate.Positions)
				{
					if (position.Coordinates.X + parentArrestorX >= coordinate1.X &&
						position.Coordinates.Y + parentArrestorY >= coordinate1.Y &&
						position.Coordinates.X + parentArrestorX <= coordinate2.X &&
						position.Coordinates.Y + parentArrestorY <= coordinate2.Y)
					{
						positions.Add(position);
					}
				}
			}

			return positions.AsReadOnly();
		}

		/// <summary>
		/// Hit test that returns the first arrestor or position, in list order, whose square around
		/// its centre contains the point. The square's half side is half the diameter. Returns null
		/// when no arrestor or position matches.
		/// </summary>
		public virtual ModelBase FindObjectAtCoordinates<T>(Coordinates coordinates, double range = 0) where T : ModelBase
		{
			if (coordinates == null)
				throw new ArgumentNullException("coordinates");

			double x = coordinates.X;
			double y = coordinates.Y;

			if (typeof (T) == typeof (Arrestor))
			{
				foreach (var arrestor in Arrestors)
				{
					// range widens the square for arrestors only. A reference point of diameter
					// 4000 with range 100 accepts points up to 2100 from its centre along each
					// axis, the square's corners included.
					var radius = arrestor.Diameter/2 + range;

					var left = arrestor.Coordinates.X;
					var top = arrestor.Coordinates.Y;

					if (x >= left - radius &&
						y >= top - radius &&
						x <= left + radius &&
						y <= top + radius)
					{
						return arrestor;
					}
				}
			}

			foreach (Plate plate in Plates)
			{
				if (typeof(T) == typeof(Plate))
				{
					throw new NotImplementedException();
				}

				if (typeof(T) == typeof(Position))
				{
					foreach (var position in plate.Positions)
					{
						// Positions use their allocation's diameter and global coordinates, and
						// ignore range.
						double radius = position.Allocation.Diameter/2;

						var left = position.GlobalCoordinates.X;
						var top = position.GlobalCoordinates.Y;

						if (x >= left - radius &&
							y >= top - radius &&
							x <= left + radius &&
							y <= top + radius)
						{
							return position;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the position on the given plate that is closest in straight-line distance to
		/// originator, looking only strictly in the given direction; Left means smaller X and Up
		/// means smaller Y. Returns null when no position lies that way.
		/// </summary>
		public virtual Position FindNearestPositionForPlate(Position originator, Plate plate, Orientation orientation)
		{
			if (originator == null)
				throw new ArgumentException("originator");

			if (plate == null)
				throw new ArgumentNullException("plate");

			Position nearestPositionFound = null;
			double? nearestDistance = null;

			foreach (Position position in plate.Positions)
			{
				if (position != originator)
				{
					if (orientation == Orientation.Left && position.GlobalCoordinates.X >= originator.GlobalCoordinates.X)
						continue;

					if (orientation == Orientation.Right && position.GlobalCoordinates.X <= originator.GlobalCoordinates.X)
						continue;

					if (orientation == Orientation.Up && position.GlobalCoordinates.Y >= originator.GlobalCoordinates.Y)
						continue;

					if (orientation == Orientation.Down && position.GlobalCoordinates.Y <= originator.GlobalCoordinates.Y)
						continue;

					double x = position.GlobalCoordinates.X - originator.GlobalCoordinates.X;
					double y = position.GlobalCoordinates.Y - originator.GlobalCoordinates.Y;
					var distance = Math.Sqrt(x*x + y*y);

					// Skips a candidate unless it is strictly nearer than the best so far, so on
					// equal distances the earlier position in plate.Positions wins.
					if (nearestDistance != null && (distance >= nearestDistance || nearestDistance == null))
						continue;

					nearestDistance = distance;
					nearestPositionFound = position;
				}
			}

			return nearestPositionFound;
		}

		/// <summary>
		/// Returns the nearest arrestor that is not a snap point and lies strictly closer than
		/// maxDistance, or null if none does.
		/// </summary>
		public virtual Arrestor FindNearestArrestor(Coordinates currentPosition, double maxDistance)
		{
			if (currentPosition == null)
				throw new ArgumentNullException("currentPosition");


			var currentX = currentPosition.X;
			var currentY = currentPosition.Y;
			double shortestDistance = 0;

			Arrestor nearestArrestor = null;

			foreach (var arrestor in Arrestors)
			{
				if (arrestor.ArrestorType == ArrestorType.SnapPoint)
				{
					continue;
				}

				double x = currentX - arrestor.Coordinates.X;
				double y = currentY - arrestor.Coordinates.Y;
				double distance = Math.Sqrt(x*x + y*y);

				if (distance >= maxDistance)
					continue;

				// Ties keep the arrestor found first. With maxDistance 500 and arrestors at
				// distances 300, 200 and 200 in list order, the first one at 200 is returned; an
				// arrestor exactly 500 away is never chosen.
				if (nearestArrestor != null && !(distance < shortestDistance))
					continue;

				shortestDistance = distance;
				nearestArrestor = arrestor;
			}

			return nearestArrestor;
		}

		/// <summary>
		/// Brings the tip states on tip plates back in line with the tip racks stored on the robot.
		/// If any reference point differs from the stored racks in whether it holds a tip plate, or
		/// in that plate's Guid, every tip on every tip plate is marked Available and the method
		/// stops. Otherwise each tip plate with a matching stored rack copies the stored states
		/// into its tips by position InternalId, and other tip plates get all tips set Unavailable.
		/// Does nothing when the robot or project is missing.
		/// </summary>
		public void RestoreTipRackState()
		{
			if (_robot == null)
				return;

			if (_robot.Project == null)
				return;

			var project = _robot.Project;
			bool mappingHasChanged = false;

			foreach (var arrestor in project.Robot.BasePlate.Arrestors)
			{
				if (arrestor.ArrestorType == ArrestorType.ReferencePoint)
				{
					var plate = project.Robot.BasePlate.GetPlateOnArrestor(arrestor);

					// A non-tip plate on the arrestor counts as no plate for this comparison.
					if (!(plate is TipPlate))
						plate = null;

					var storedTipRack = project.Robot.GetTipRackOnArrestor(arrestor);

					// A stored rack without a tip plate, or a tip plate without a stored rack,
					// means the mapping has changed.
					if (plate == null && storedTipRack != null || plate != null && storedTipRack == null)
					{
						mappingHasChanged = true;
						break;
					}

					if (plate != null && storedTipRack != null && plate.Guid != storedTipRack.PlateGuid)
					{
						mappingHasChanged = true;
						break;
					}
				}
			}

			if (mappingHasChanged == true)
			{
				foreach (var plate in project.Robot.BasePlate.Plates)
				{
					if (plate is TipPlate)
					{
						var tipPlate = plate as TipPlate;
						tipPlate.MarkAllTipsAs(TipState.Available);
					}
				}

				return;
			}

			foreach (var plate in project.Robot.BasePlate.Plates)
			{
				if (plate is TipPlate)
				{
					var storedTipRack = project.Robot.GetTipRackOnArrestor(plate.ParentArrestor);

					if (storedTipRack != null && storedTipRack.PlateGuid == plate.Guid)
					{
						foreach (var position in plate.Positions)
						{
							var internalId = position.InternalId;
							// Stored states are keyed by the position's InternalId; the lookup
							// happens even for positions whose allocation is not a Tip, which are
							// then left unchanged.
							var tipState = storedTipRack.TipStates[internalId];
							var tip = position.Allocation as Tip;

							if (tip != null)
							{
								tip.TipState = tipState;
							}
						}

						continue;
					}

					foreach (var position in plate.Positions)
					{	
						var tip = position.Allocation as Tip;

						if (tip != null)
						{
							tip.TipState = TipState.Unavailable;
						}
					}
				}
			}
		}

		/// <summary>
		/// True when at least one plate is a TipPlate.
		/// </summary>
		public bool HasTipRacks
		{
			get
			{
				bool hasTipRacks = false;

				foreach (var plate in Plates)
				{
					if (plate is TipPlate)
					{
						hasTipRacks = true;
						break;
					}
				}

				return hasTipRacks;
			}
		}

		/// <summary>
		/// Gets the width.
		/// </summary>
		/// <value>The width.</value>
		public Double Width
		{
			// Needs at least two boundary points and uses only points 0 and 1: (0, 0) and (1280,
			// 0) give 1280. The constructor accepts a single point, and with only one point this
			// throws.
			get
			{
				return Boundaries[1].X - Boundaries[0].X;
			}
		}

		/// <summary>
		/// Gets the height.
		/// </summary>
		/// <value>The height.</value>
		public Double Height
		{
			// Needs at least four boundary points; with (0, 0) first and (0, 860) fourth, the
			// height is 860.
			get
			{
				return Boundaries[3].Y - Boundaries[0].Y;
			}
		}

		/// <summary>
		/// The first arrestor in the list. Throws when there are none, which RefX and RefY guard
		/// against.
		/// </summary>
		public Arrestor ReferenceArrestor
		{
			get
			{
				return Arrestors[0];
			}
		}

		/// <summary>
		/// Gets the well 'H.12', e.g., WellName should be in the format 'PlateDisplayCoordinate.WellDisplayCoordinate'.
		/// </summary>
		/// <param name="wellName">Name of the well.</param>
		/// <returns></returns>
		public Position GetPositionForWellName(String wellName)
		{
			// Matches the part before the first dot against each plate's own display coordinate
			// and passes the part after it to that plate, so "3.H12" looks for well H12 on plate
			// 3. Text after a second dot is ignored.
			if (wellName == null)
				throw new ArgumentNullException("wellName");

			if (wellName.Contains(".") == false)
				throw new ArgumentException("Invalid well name handed over. No '.' found.");

			String[] parts = wellName.Split('.');

			if (parts.Length < 2)
				throw new ArgumentException("Invalid well name handed over: " + wellName);

			foreach (Plate plate in _plates)
			{
				if (plate.DisplayCoordinate == parts[0])
				{
					// The first plate with that number decides the result, even when it has no
					// such well.
					return plate.FindPositionByDisplayCoordinate(parts[1]);
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the position for well name without exceptions.
		/// </summary>
		/// <param name="wellName">Name of the well.</param>
		/// <returns></returns>
		public Position GetPositionForWellNameNoEx(String wellName)
		{
			// Same lookup as GetPositionForWellName, but bad input yields null instead of an
			// exception.
			if (wellName == null)
				return null;

			if (wellName.Contains(".") == false)
				return null;

			String[] parts = wellName.Split('.');

			if (parts.Length < 2)
				return null;

			foreach (Plate plate in _plates)
			{
				if (plate.DisplayCoordinate == parts[0])
				{
					return plate.FindPositionByDisplayCoordinate(parts[1]);
				}
			}

			return null;
		}

		/// <summary>
		/// Builds a copy whose arrestor and plate lists hold clones of this base plate's items,
		/// instead of the shared objects that Clone puts there. The robot and the boundary point
		/// objects are still shared.
		/// </summary>
		public BasePlate CloneNoRef()
		{
			BasePlate basePlateClone = this.Clone() as BasePlate;
			basePlateClone._arrestors.Clear();
			basePlateClone._plates.Clear();

			foreach (var basePlateArrestor in Arrestors)
			{
				// Create new instances
				basePlateClone._arrestors.Add(basePlateArrestor.Clone() as Arrestor);
			}

			foreach (var basePlatePlate in Plates)
			{
				// Create new instances
				basePlateClone._plates.Add(basePlatePlate.Clone());
			}

			return basePlateClone;
		}

		public override object Clone()
		{
			// The constructor gives the copy a new ObjectId and its own boundary list holding the
			// same Coordinates objects. CopyTo then fills the copy's arrestors and plates with the
			// same objects as this instance.
			BasePlate basePlateCopy = new BasePlate(this.Robot, this.Boundaries.ToList());
			basePlateCopy.IsClone = true;
			this.CopyTo(basePlateCopy);

			return basePlateCopy;
		}

		/// <summary>
		/// Replaces the target's arrestor and plate lists with this instance's items, sharing the
		/// objects. The target's boundaries and unusable areas stay unchanged.
		/// </summary>
		public void CopyTo(BasePlate target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			target._arrestors.Clear();

			foreach (var basePlateArrestor in Arrestors)
			{
				target._arrestors.Add(basePlateArrestor);
			}


            target._plates.Clear();

			foreach (var basePlatePlate in Plates)
			{
				target._plates.Add(basePlatePlate);
			} 
		}

		/// <summary>
		/// Corners are passed to UnusableArea in the order given. IsReachable treats the area's
		/// Coordinates1 as the lower bound and Coordinates2 as the upper bound on both axes.
		/// </summary>
		public UnusableArea CreateUnusableArea(Coordinates coordinate1, Coordinates coordinate2)
		{
			if (coordinate1 == null)
				throw new ArgumentNullException("coordinate1");

			if (coordinate2 == null)
				throw new ArgumentNullException("coordinate2");

			var area = new UnusableArea(coordinate1.X, coordinate1.Y, coordinate2.X, coordinate2.Y);
			_unusableArea.Add(area);

			return area;
		}

		/// <summary>
		/// Throws KeyNotFoundException for an area that is not in this base plate's list.
		/// </summary>
		public void RemoveUnusableArea(UnusableArea area)
		{
			if (!_unusableArea.Contains(area))
				throw new KeyNotFoundException("The handed over unusable area does not exist.");

			_unusableArea.Remove(area);
		}

		public void ClearUnusableAreas()
		{
			_unusableArea.Clear();
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<UnusableArea> UnusableAreas
		{
			get { return _unusableArea.AsReadOnly(); }
		}

		/// <summary>
		/// A position is unreachable when its global point lies inside any unusable area, edges
		/// included. With an area from (0, 0) to (100, 100), a position at (100, 50) is unreachable
		/// and one at (101, 50) is reachable; with no areas, every position is reachable.
		/// </summary>
		public bool IsReachable(Position position)
		{
			if (position == null)
				throw new ArgumentNullException("position");

			foreach (var area in UnusableAreas)
			{
				if (position.GlobalCoordinates.X >= area.Coordinates1.X &&
					position.GlobalCoordinates.X <= area.Coordinates2.X &&
					position.GlobalCoordinates.Y >= area.Coordinates1.Y &&
					position.GlobalCoordinates.Y <= area.Coordinates2.Y)
				{
					return false;
				}	
			}

			return true;
		}


		/// <summary>
		/// Gets the reference arrestor X value.
		/// </summary>
		public Int32 RefX
		{
			get
			{
				// Returns 0 when no arrestor exists, where ReferenceArrestor would throw.
				if (Arrestors.Count > 0)
				{
					return ReferenceArrestor.Coordinates.X;
				}

				return 0;
			}
		}

		/// <summary>
		/// Gets the reference arrestor Y value.
		/// </summary>
		public Int32 RefY
		{
			get
			{
				if (Arrestors.Count > 0)
				{
					return ReferenceArrestor.Coordinates.Y;
				}

				return 0;
			}
		}

		/// <summary>
		/// Returns the position for given display coordinate (p.e. '1.H12').
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <returns></returns>
		public Position GetPositionForGlobalDisplayCoordinate(String identifier)
		{
			// identifier must not be null. Exactly one dot is required, so "1.H12" is accepted and
			// "1.H12.x" returns null. Unlike GetPositionForWellName, the first part is matched
			// against the parent arrestor's display number, and a plate that lacks the position
			// does not stop the search.
			String[] parts = identifier.Split('.');

			if (parts.Length != 2)
				return null;

			foreach (Plate plate in Plates)
			{
				if (plate.ParentArrestor.DisplayCoordinate == parts[0])
				{
					Position position = plate.GetPositionForDisplayCoordinate(parts[1]);

					if (position != null)
						return position;
				}
			}

			return null;
		}

		/// <summary>
		/// Clears the remaining volume and the trigger-level flag of every well on fluid plates;
		/// other plates and allocations are untouched.
		/// </summary>
		public void ResetRemainingVolumes()
		{
			var plates = this.Plates;

			foreach(var plate in plates)
			{
				if(plate is FluidPlate)
				{
					foreach(var position in plate.Positions)
					{
						if(position.Allocation is Well)
						{
							(position.Allocation as Well).RemainingVolume = 0;
							(position.Allocation as Well).IsTriggerLevelReached = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the fluid level of every well on fluid plates to 0.
		/// </summary>
		public void ResetZFluidLevel()
		{
			var plates = this.Plates;

			foreach(var plate in plates)
			{
				if(plate is FluidPlate)
				{
					foreach(var position in plate.Positions)
					{
						if(position.Allocation is Well)
						{
							(position.Allocation as Well).FluidLevelInWell = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the adjustment flag and Z delta of each tip plate. Plates are processed in
		/// parallel, each iteration touching only its own plate, and the call returns once all are
		/// done.
		/// </summary>
		public void ResetTipAdjustments()
		{
			var plates = this.Plates;


            Parallel.ForEach(plates, plate =>
                {
                    if (plate is TipPlate)
                    {
                        (plate as TipPlate).IsAdjusted = false;
                        (plate as TipPlate).TipAdjustmentDeltaZ = 0;
                    }
                });
		}


        	/// <summary>
        	/// Sets IsLevelDirty to the given flag for every well on fluid plates.
        	/// </summary>
        	public void SetAllFluidLevelsDirty(Boolean dirtyFlag)
	        {
                foreach (Plate plate in this.Plates)
                {
                    if (plate is FluidPlate)
                    {
                        foreach (Position position in plate.Positions)
                        {
                            if (position.Allocation is Well)
                            {
                              (position.Allocation as Well)
                              .IsLevelDirty = dirtyFlag;
                            }
                        }
                    }
                }
		}
	}
}
