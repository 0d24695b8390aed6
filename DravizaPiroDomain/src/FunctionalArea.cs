using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Services;
using System.Diagnostics.CodeAnalysis;


namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Represents a functional area including logic for sorting and adding/removing
    /// positions.<br></br> Project functionality defines what kind of operation are allowed
    /// within a functional area.<br></br>
    /// </summary>
    [Serializable]
    public abstract class FunctionalArea : ModelBase
    {
        /// <summary>
        /// Set through the internal Project setter or by CopyTo; every overload without an explicit
        /// rules argument throws InvalidOperationException while this is null.
        /// </summary>
        protected Project _project;
        protected List<Position> _positions = new List<Position>();
        protected VerticalOrientation _verticalDirection;
        protected HorizontalOrientation _horizontalDirection;
        protected AreaOrientation _areaOrientation = AreaOrientation.Horizontal;
        /// <summary>
        /// While true, the sorting overrides in derived areas skip resorting so the order stays
        /// stable during pipetting; EndUpdateArea clears it.
        /// </summary>
        protected bool _isAsyncUpdateEnabled;

        /// <summary>
        /// Internal so that only types in this assembly can derive and create areas.
        /// </summary>
        internal FunctionalArea()
        {
        }

        /// <summary>
        /// Called when pipetting to this sample has begun.  Prevents sorting.
        /// </summary>
        public virtual void BeginUpdateArea()
        {
            this._isAsyncUpdateEnabled = true;
        }

        /// <summary>
        /// Called when pipetting to this sample has ended.  Sorts positions properly.
        /// </summary>
        public virtual void EndUpdateArea()
        {
            this._isAsyncUpdateEnabled = false;
        }

        /// <summary>
        /// Called when pipetting to this sample has ended.  Sorts positions properly.
        /// </summary>
        public virtual void EndUpdateArea(AreaOrientation areaOrientation, VerticalOrientation verticalOrientation, HorizontalOrientation horizontalOrientation)
        {
            this._isAsyncUpdateEnabled = false;
            // This overload replaces the stored orientation that the parameterless
            // PerformPositionSorting and later content sorts will use.
            this._areaOrientation = areaOrientation;
            this._verticalDirection = verticalOrientation;
            this._horizontalDirection = horizontalOrientation;
        }

        /// <summary>
        /// Gets a list of positions that are in this functional area.
        /// </summary>
        /// <value></value>
        /// <returns>The read-only list containing the position.</returns>
        /// <remarks></remarks>
        public virtual ReadOnlyCollection<Position> Positions
        {
            get
            {
                // AsReadOnly wraps the live list, so callers see later adds and sorts without
                // being able to change the list themselves.
                return this._positions.AsReadOnly();
            }
        }
        /// <summary>
        /// Gets the orientation of the functional area.
        /// </summary>
        /// <value></value>
        /// <returns>The orientation.</returns>
        /// <remarks></remarks>
        public AreaOrientation Orientation
        {
            get
            {
                return this._areaOrientation;
            }
        }
        /// <summary>
        /// Gets the vertical direction of this functional area.
        /// </summary>
        /// <value></value>
        /// <returns>Vertical direction</returns>
        /// <remarks></remarks>
        public VerticalOrientation VerticalDirection
        {
            get
            {
                return this._verticalDirection;
            }
        }
        /// <summary>
        /// Gets the horizontal direction of the functional area.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public HorizontalOrientation HorizontalDirection
        {
            get
            {
                return this._horizontalDirection;
            }
        }
        /// <summary>
        /// Gets the project containing this functional area.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual Project Project
        {
            get
            {
                return this._project;
            }
            internal set
            {
                this._project = value;
            }
        }
        /// <overloads>Sorts the positions associated with this functional area.</overloads>
        /// <summary>Sorts the positions associated with this functional area based on the orientation
        /// of this functional area.</summary>
        /// <param name="areaOrientation"></param>
        /// <param name="verticalDirection"></param>
        /// <param name="horizontalDirection"></param>
        public void PerformPositionSorting(AreaOrientation areaOrientation, VerticalOrientation verticalDirection, HorizontalOrientation horizontalDirection)
        {
            // The orientation is stored before sorting, so a later parameterless
            // PerformPositionSorting repeats this same order.
            this._areaOrientation = areaOrientation;
            this._verticalDirection = verticalDirection;
            this._horizontalDirection = horizontalDirection;
            PositionComparer positionComparer = new PositionComparer(areaOrientation, verticalDirection, horizontalDirection);
            // The list instance itself is the lock object, so every method that locks it
            // serializes with this sort.
            lock (this._positions)
            {
                this._positions.Sort(positionComparer);
            }
        }
        /// <summary>
        /// Sorts the positions in this area using the last saved functional area orientation,
        /// vertical orientation and horizontal orientation.
        /// </summary>
        public void PerformPositionSorting()
        {
            PositionComparer positionComparer = new PositionComparer(this._areaOrientation, this._verticalDirection, this._horizontalDirection);
            lock (this._positions)
            {
                this._positions.Sort(positionComparer);
            }
        }
        /// <summary>
        /// Determines whether a position is can be added to this functional area.
        /// </summary>
        /// <param name="positionToAdd"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual bool IsAddPositionPossible(Position positionToAdd)
        {
            if (_project == null)
                throw new InvalidOperationException("Project is null");
            // The rules object decides; this area only supplies itself as the target.
            return this.IsAddPositionPossible(positionToAdd, _project.AddFunctionalAreaRules);
        }

        public virtual bool IsAddPositionPossible(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            if (addFunctionalAreaRules == null)
            {
                throw new ArgumentNullException("addFunctionalAreaRules");
            }

            return addFunctionalAreaRules.IsAddFunctionalAreaPossible(positionToAdd, this);
        }

        private void RemovePositionFromCurrentFunctionalArea(Position positionToRemove)
        {
            // A position belongs to at most one area, so it is detached from its current owner,
            // which may be this area, before it is added here.
            FunctionalArea functionalArea = this._project.FindFunctionalAreaForPosition(positionToRemove);
            if (functionalArea != null)
            {
                functionalArea.RemovePosition(positionToRemove);
                // An area left with no positions is removed from the project, so no empty areas
                // remain.
                if (functionalArea.Positions.Count < 1)
                {
                    _project.RemoveFunctionalArea(functionalArea);
                }
            }
        }


        /// <summary>
        /// Adds the position to the functional area.
        /// </summary>
        /// <param name="positionToAdd"></param>
        /// <remarks></remarks>
        public virtual void AddPosition(Position positionToAdd)
        {
            if (this.Project == null)
            {
                throw new InvalidOperationException("Project is null");
            }

            this.AddPosition(positionToAdd, this._project.AddFunctionalAreaRules);
        }

        public virtual void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            // Checked before the move out of the old area, so a duplicate fails with no side
            // effects.
            if (this._positions.Contains(positionToAdd))
            {
                throw new ArgumentException("The list aready contains this object!");
            }

            this.RemovePositionFromCurrentFunctionalArea(positionToAdd);


            lock (this._positions)
            {
                // Set Movement Direction for the Rotation of the Area
                if (_positions.Count() == 0)
                {
                    Plate plate = positionToAdd.Plate;
                    if (plate != null)
                    {
                        this._areaOrientation = plate.PlateOrientation;
                        this._horizontalDirection = plate.HorizontalDirection;
                        this._verticalDirection = plate.VerticalDirection;
                    }
                }
                // Appended at the end without sorting; the order is restored only when a sort is
                // called.
                this._positions.Add(positionToAdd);

                // Set min fluid level for wells only
                if (positionToAdd.Allocation is Well)
                {
                    // Reagent, diluent and mix wells keep their own minimum fluid level; wells in
                    // every other area get 500.
                    if (!(this is ReagentsArea) && !(this is DiluentArea) && !(this is MixArea))
                        (positionToAdd.Allocation as Well).MinimumFluidLevel = 500;
                }
            }

            // The back reference is set after the list add, so a rules callback below sees a
            // consistent state.
            positionToAdd.FunctionalArea = this;

            // A null rules object is allowed here and just skips the extra project logic.
            if (addFunctionalAreaRules != null)
            {
                addFunctionalAreaRules.PerformAddFunctionalAreaLogic(positionToAdd, this);
            }
        }

        public virtual void ReplacePosition(Position positionToReplace, Position newPosition)
        {
            // IndexOf runs outside the lock, so the index is only valid if no other thread changes
            // the list before the lock is taken.
            int index = this._positions.IndexOf(positionToReplace);
            if (index < 0)
                throw new ArgumentException("Given position to replace not found within the functional area.");

            lock (this._positions)
            {
                // Keeps the slot, so newPosition takes the old sort index; FunctionalArea
                // references on both positions are left unchanged.
                this._positions.RemoveAt(index);
                this._positions.Insert(index, newPosition);
            }
        }

        /// <summary>
        /// Determines whether all items within a position collection can be added to this
        /// functional area.
        /// </summary>
        /// <param name="positionCollection"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public virtual bool IsAddPositionRangePossible(IEnumerable<Position> positionCollection)
        {
            if (this.Project == null)
            {
                throw new InvalidOperationException("Project is null");
            }

            return this.IsAddPositionRangePossible(positionCollection, _project.AddFunctionalAreaRules);
        }

        public virtual bool IsAddPositionRangePossible(IEnumerable<Position> positionCollection, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            // All stops at the first position that fails, and an empty collection returns true.
            return positionCollection.All(position =>
            {
                return this.IsAddPositionPossible(position, addFunctionalAreaRules);
            });
        }

        /// <summary>
        /// Adds a range of positions to the functional area.
        /// </summary>
        /// <param name="positionCollection"></param>
        /// <remarks></remarks>
        public virtual void AddPositionRange(IEnumerable<Position> positionCollection)
        {
            if (this.Project == null)
            {
                throw new InvalidOperationException("Project is null");
            }

            this.AddPositionRange(positionCollection, _project.AddFunctionalAreaRules);
        }

        public virtual void AddPositionRange(IEnumerable<Position> positionCollection, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            // Adds one by one with no rollback, so a failure part way leaves the earlier positions
            // added.
            foreach (Position position in positionCollection)
            {
                this.AddPosition(position, addFunctionalAreaRules);
            }
        }

        /// <summary>
        /// Determines whether a position can be removed from this functional area.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool IsRemovePositionPossible(Position position)
        {
            if (this.Project == null)
            {
                throw new InvalidOperationException("Project is null");
            }
            return this.IsRemovePositionPossible(position, _project.RemoveFunctionalAreaRules);
        }

        public bool IsRemovePositionPossible(Position position, IRemoveFunctionalAreaRules removeFunctionalAreaRules)
        {
            if (removeFunctionalAreaRules == null)
            {
                throw new ArgumentNullException("removeFunctionalAreaRules");
            }

            return removeFunctionalAreaRules.IsRemoveFunctionalAreaPossible(position, this);
        }

        /// <summary>
        /// Removes a position from this functional area.
        /// </summary>
        /// <param name="positionToRemove"></param>
        /// <remarks></remarks>
        public virtual void RemovePosition(Position positionToRemove)
        {
            if (this.Project == null)
            {
                throw new InvalidOperationException("Project is null");
            }


            this.RemovePosition(positionToRemove, this._project.RemoveFunctionalAreaRules);
        }

        public virtual void RemovePosition(Position positionToRemove, IRemoveFunctionalAreaRules removeFunctionalAreaRules)
        {
            // The link is cleared before the list removal and the rules run, even if the position
            // was not in this area.
            positionToRemove.FunctionalArea = null;

            lock (this._positions)
            {
                this._positions.Remove(positionToRemove);
            }

            if (removeFunctionalAreaRules != null)
            {
                removeFunctionalAreaRules.PerformRemoveFunctionalAreaLogic(positionToRemove, this);
            }
        }

        /// <summary>
        /// Removes all items form this functional area without performing any logic.
        /// </summary>
        /// <remarks></remarks>
        public virtual void ClearAllPositions()
        {
            // No remove rules run here, unlike RemovePosition.
            lock (_positions)
            {
                foreach (Position position in this._positions)
                {
                    position.FunctionalArea = null;
                }

                this._positions.Clear();
            }
        }

        /// <summary>
        /// Returns the next position in result list after the specified position.
        /// In this case the order of the list is from first to last position.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Position GetNextPosition(Position pos)
        {
            if (!this._positions.Contains(pos))
            {
                throw new ArgumentOutOfRangeException("pos", "The position is not an element of this area");
            }

            // When pos is the last entry there is no next position, so this returns null.
            if (pos == this._positions.Last())
            {
                return null;
            }

            try
            {
                // An index equal to Count makes the indexer throw
                // ArgumentOutOfRangeException, which becomes a null result.
                return this._positions[this._positions.IndexOf(pos) + 1];
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
        /// <summary>
        /// Searches the next free position. The basis of the search is the 'current position'.
        /// If this is null, the first free position is returned. The order of the list is from
        /// first to last position.
        /// </summary>
        /// <param name="basePosition"></param>
        /// <returns></returns>
        public Position GetNextFreePosition(Position basePosition = null)
        {
            Position pos;

            lock (this._positions)
            {
                // Free means no position groups and no fluid transport in either direction in the
                // project.
                if (basePosition == null)
                {
                    pos =
                        this._positions.Where(
                            p => p.PositionGroups.Count < 1 && this._project.FindFluidTransportsForPosition(p, FluidTransportDirection.Both).Count < 1).
                            FirstOrDefault();
                }
                else
                {
                    // An unknown basePosition gives -1, so the search starts from the first
                    // position.
                    int index = this._positions.IndexOf(basePosition);
                    pos =
                        this._positions.Where(
                            p =>
                            this._positions.IndexOf(p) > index
                            && p.PositionGroups.Count < 1 && this._project.FindFluidTransportsForPosition(p, FluidTransportDirection.Both).Count < 1).FirstOrDefault();
                }
            }

            return pos;
        }
        /// <summary>
        /// Determines the number of free positions in this functional area. A position is free if
        /// no position group is associated with.
        /// </summary>
        /// <returns></returns>
        public int CountFreePositions
        {
            // Uses the same free test as GetNextFreePosition but without taking the lock.
            get { return this._positions.Where(p => p.PositionGroups.Count < 1 && this._project.FindFluidTransportsForPosition(p, FluidTransportDirection.Both).Count < 1).Count(); }
        }

        /// <summary>
        /// Copies the functional area to a target.
        /// </summary>
        /// <param name="target"></param>
        public virtual void CopyTo(FunctionalArea target)
        {
            // Adds to whatever the target already holds and leaves each position's FunctionalArea
            // pointing at its current area.
            foreach (Position p in this.Positions)
                target._positions.Add(p);

            target._areaOrientation = _areaOrientation;
            target._horizontalDirection = _horizontalDirection;
            target._project = _project;
            target._verticalDirection = _verticalDirection;
            target.DisplayName = this.DisplayName;
        }

        /// <summary>
        /// All plates of a functional area.
        /// </summary>
        public IEnumerable<Plate> Plates
        {
            get
            {
                // The set removes duplicates, since many wells share one plate; a position with no
                // plate adds a single null entry.
                var list = new HashSet<Plate>();

                foreach (Position p in Positions)
                    list.Add(p.Plate);

                return list;
            }
        }
    }
}
