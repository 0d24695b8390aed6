using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Represents a functional area, containing an ordered list of samples, used for
    /// automatic sample dilution.
    /// </summary>
    [Serializable]
    public abstract class ContentArea : FunctionalArea
    {
        /// <summary>
        /// Kept in the same order as the positions through PositionComparer, except while an async
        /// update is running.
        /// </summary>
        private readonly List<Content> _contentList = new List<Content>();
        private readonly List<PositionGroup> _positionGroups = new List<PositionGroup>();

        internal ContentArea()
        {
        }

        /// <summary>
        /// Gets the list of samples that are in this functional area.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks>Useful, if the ContentArea's collection is of type 'Sample'.</remarks>
        public ReadOnlyCollection<Content> ContentList
        {
            get { return this._contentList.AsReadOnly(); }
        }

        /// <summary>
        /// Called when pipetting to this sample has ended. Sorts positions properly.
        /// Do not use this method if this functional area is part of a 'Diluents.Report'.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Reason: A (re)sorting the positions may lead to an invalid report path.
        /// </para>
        /// </remarks>
        public override void EndUpdateArea()
        {
            // Sorts only if BeginUpdateArea was called; otherwise the lists are assumed to be in
            // order already.
            if (this._isAsyncUpdateEnabled)
            {
                PositionComparer positionComparer = new PositionComparer(this.Orientation, this.VerticalDirection, this.HorizontalDirection);

                //sort the list of samples
                this._contentList.Sort(positionComparer.Compare);

                //sort the list of positions
                this.PerformPositionSorting();
            }

            // Called last so the flag is still set while the sorting above runs.
            base.EndUpdateArea();
        }

        /// <summary>
        /// Called when pipetting to this sample has ended. Sorts positions properly.
        /// Do not use this method if this functional area is part of a 'Diluents.Report'.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Reason: A (re)sorting the positions may lead to an invalid report path.
        /// </para>
        /// </remarks>
        public override void EndUpdateArea(AreaOrientation areaOrientation, VerticalOrientation verticalOrientation, HorizontalOrientation horizontalOrientation)
        {
            // The new orientation is used only when an update is active; otherwise the call does
            // nothing and the flag is not cleared.
            if (this._isAsyncUpdateEnabled)
            {
                // Stores the new orientation first so the comparer built below uses it.
                base.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);

                PositionComparer positionComparer = new PositionComparer(this.Orientation, this.VerticalDirection, this.HorizontalDirection);

                //sort the list of samples
                this._contentList.Sort(positionComparer.Compare);

                //sort the list of positions
                this.PerformPositionSorting();
            }
        }

        public virtual void AddContent(Content content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            // No duplicate check; the same content can be listed twice.
            this._contentList.Add(content);
            content.FunctionalArea = this;

            // During an async update the list is left unsorted until EndUpdateArea.
            if (!this._isAsyncUpdateEnabled)
            {
                PositionComparer positionComparer = new PositionComparer(this.Orientation, this.VerticalDirection, this.HorizontalDirection);
                //sort the list of samples
                this._contentList.Sort(positionComparer.Compare);
            }

            // Clones are never validated, so copies do not register validation messages.
            if (!content.IsClone && (content is Mix))
            {
                var validator = this.Project.GetValidationEngine().GetValidator<Mix>();

                // Validate
                validator.Validate(content);
            }
            else
                if (!content.IsClone && (content is Sample))
                {
                    var validator = this.Project.GetValidationEngine().GetValidator<Sample>();

                    // Validate
                    validator.Validate(content);
                }
        }

        /// <summary>
        /// Abstract method to check if content can be added to the functional area.
        /// </summary>
        /// <returns></returns>
        protected abstract bool CheckContent<T>();


        public virtual T AddContent<T>(Position pos) where T : Content, new()
        {
            if (!this.CheckContent<T>())
            {
                // Checked before the null checks, so a wrong type wins over a null pos.
                throw new ArrayTypeMismatchException("This functional area cannot store content of the given type.");
            }

            if (pos == null)
            {
                throw new ArgumentNullException("pos");
            }

            if (pos.Allocation == null)
            {
                throw new ArgumentException("'pos.Allocation' must not be null");
            }

            Content content = new T();
            content.DisplayName = "Uninitialized";
            content.FunctionalArea = this;
            // The content is linked before the Well check, so a non-well allocation throws with
            // FunctionalArea already set on an object that is then dropped.
            content.Well = pos.Allocation as Well;

            if (content.Well == null)
            {
                throw new ArgumentException("pos.Allocation is not a well");
            }
            // Sets the two-way link between well and content.
            content.Well.Content = content;

            lock (this._contentList)
            {
                this._contentList.Add(content);
            }


            if (!this._isAsyncUpdateEnabled)
            {
                PositionComparer positionComparer = new PositionComparer(this.Orientation, this.VerticalDirection, this.HorizontalDirection);
                //sort the list of samples
                this._contentList.Sort(positionComparer.Compare);
            }


            // This checks the area's IsClone flag, while the overload that takes a content checks
            // the content's flag.
            if (typeof(T) == typeof(Mix) && !this.IsClone)
            {
                var validator = this.Project.GetValidationEngine().GetValidator<Mix>();
                // Validate
                validator.Validate(content);
            }
            else
                if (typeof(T) == typeof(Sample) && !this.IsClone)
                {
                    var validator = this.Project.GetValidationEngine().GetValidator<Sample>();
                    // Validate
                    validator.Validate(content);
                }
            // Never null here, because T derives from Content.
            return content as T;
        }

        /// <summary>
        /// Removes the sample from this functional area and detach the current sample from it.
        /// </summary>
        /// <param name="contentToRemove">Sample to remove.</param>
        /// <remarks></remarks>
        public void RemoveContent(Content contentToRemove)
        {
            lock (this._contentList)
            {
                this._contentList.Remove(contentToRemove);
            }

            // Mix components are unregistered one by one, since each one holds its own validation
            // messages.
            var mix = contentToRemove as Mix;
            if (mix != null && !contentToRemove.IsClone)
            {
                foreach (MixComponent mcomp in mix.Components)
                {
                    // Unregister mix components
                    Project.UnregisterModelFromValidationMessages(mcomp, false);
                }
            }
            if (contentToRemove != null)
            {
                // Unregister sample
                Project.UnregisterModelFromValidationMessages(contentToRemove, false);
                // Null content is allowed because a well may hold none; the list Remove above
                // already accepted it.
                contentToRemove.FunctionalArea = null;
            }
        }

        /// <overloads>
        /// Adds a position group to this functional area.
        /// </overloads>
        /// <summary>
        /// Adds a position group to this functional area. A position group defines the subset
        /// of positions that are dilutable.
        /// </summary>
        /// <param name="groupToAdd">Specifies the position group to add.</param>
        /// <remarks></remarks>        
        public virtual void AddPositionGroup(PositionGroup groupToAdd)
        {
            if (groupToAdd == null)
            {
                throw new ArgumentNullException("groupToAdd");
            }

            lock (this._positionGroups)
            {
                this._positionGroups.Add(groupToAdd);
            }

            groupToAdd.ContentArea = this;

            var reactionDefinition = groupToAdd as ReactionDefinition;
            if (reactionDefinition != null && !groupToAdd.IsClone)
            {
                var validator = this._project.GetValidationEngine().GetValidator<ReactionDefinition>();
                // Validate
                validator.Validate(reactionDefinition);
            }
        }


        /// <summary>
        /// Adds a position group to this functional area at the specified index. A position group defines the subset
        /// of positions that are dilutable.
        /// </summary>
        /// <param name="groupToAdd">Specifies the position group to add.</param>
        /// <param name="index">Specifies the index of the position group (required when
        /// reaction interpolation is used).</param>
        /// <remarks></remarks>        
        public virtual void InsertPositionGroup(PositionGroup groupToAdd, int index)
        {
            if (groupToAdd == null)
            {
                throw new ArgumentNullException("groupToAdd");
            }

            lock (this._positionGroups)
            {
                // Insert throws ArgumentOutOfRangeException if index is below 0 or above Count.
                this._positionGroups.Insert(index, groupToAdd);
            }

            groupToAdd.ContentArea = this;

            var reactionDefinition = groupToAdd as ReactionDefinition;
            if (reactionDefinition != null && !groupToAdd.IsClone)
            {
                var validator = this._project.GetValidationEngine().GetValidator<ReactionDefinition>();
                // Validate
                validator.Validate(reactionDefinition);
            }
        }


        /// <summary>
        /// Remove a position group from this functional area.
        /// </summary>
        /// <param name="groupToRemove">Specifies the position group to remove.</param>
        /// <remarks></remarks>
        public virtual void RemovePositionGroup(PositionGroup groupToRemove)
        {
            if (groupToRemove == null)
            {
                throw new ArgumentNullException("groupToRemove");
            }

            lock (this._positionGroups)
            {
                this._positionGroups.Remove(groupToRemove);
            }

            // Only reaction definitions registered messages when added, so only those are
            // unregistered.
            groupToRemove.ContentArea = null;

            if (groupToRemove is ReactionDefinition && !groupToRemove.IsClone)
            {
                _project.UnregisterModelFromValidationMessages(groupToRemove, false);
            }
        }

        /// <summary>
        /// Gets all the position groups associated with the functional area.
        /// </summary>
        /// <value></value>
        /// <returns>Read-only list containing the position groups.</returns>
        /// <remarks></remarks>
        public ReadOnlyCollection<PositionGroup> PositionGroups
        {
            get
            {
                return this._positionGroups.AsReadOnly();
            }
        }

        /// <summary>
        /// Finds all sample groups that contain the specified position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns>A list of all position groups containing the specified position.
        /// An empty list is returned if no such position groups found.</returns>
        /// <remarks></remarks>
        public virtual ReadOnlyCollection<PositionGroup> FindPositionGroupsForPosition(Position position)
        {
            List<PositionGroup> list = new List<PositionGroup>();
            foreach (PositionGroup p in this.PositionGroups)
            {
                // Matches by Contains on each group, so a position in several groups shows up in
                // each of them.
                if (p.Positions.Contains(position))
                {
                    list.Add(p);
                }
            }
            return list.AsReadOnly();
        }

        /// <overloads>
        /// Finds the sample based on a value search criteria.
        /// </overloads>
        /// <summary>
        /// Finds the sample based on display name.
        /// </summary>
        /// <param name="displayName">
        /// A keyword to find a specific sample within this functional area.
        /// </param>
        /// <returns>The sample matching the display name.</returns>
        /// <remarks></remarks>
        public virtual Content FindContentForDisplayName(string displayName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }

            foreach (Content q in this._contentList)
            {
                // ToLower uses the current culture, unlike the ordinal ignore case used by the
                // prefix search below.
                if (q.DisplayName != null && q.DisplayName.ToLower().Equals(displayName.ToLower()))
                {
                    return q;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds all samples whose display name match the given search string.
        /// </summary>
        /// <param name="displayName">
        /// A string of at least one character that defines the result set.
        /// </param>
        /// <returns>The samples which contain the given string.</returns>
        /// <remarks></remarks>
        public virtual ReadOnlyCollection<Content> FindContentMatchingDisplayName(string displayName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }

            List<Content> list = new List<Content>();
            foreach (Content q in this._contentList)
            {
                // An empty search string matches every content that has a name.
                if (q.DisplayName != null && q.DisplayName.StartsWith(displayName, StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(q);
                }
            }
            return list.AsReadOnly();
        }

        /// <summary>
        /// Removes a position from this functional area.
        /// </summary>
        /// <param name="positionToRemove"></param>
        /// <remarks></remarks>
        public override void RemovePosition(Position positionToRemove)
        {
            if (positionToRemove == null)
            {
                throw new ArgumentNullException("positionToRemove");
            }
            // Goes straight to the rules overload, so unlike the base this throws
            // NullReferenceException when there is no project.
            this.RemovePosition(positionToRemove, this._project.RemoveFunctionalAreaRules);
        }

        public override void RemovePosition(Position positionToRemove, IRemoveFunctionalAreaRules removeFunctionalAreaRules)
        {
            if (positionToRemove == null)
            {
                throw new ArgumentNullException("positionToRemove");
            }

            Well well = positionToRemove.Allocation as Well;
            if (well == null)
            {
                throw new InvalidOperationException("Allocation must be a well!");
            }

            // The content is detached from the area and the well before the base removes the
            // position and runs the rules.
            this.RemoveContent(well.Content);
            well.Content = null;

            base.RemovePosition(positionToRemove, removeFunctionalAreaRules);
        }

        /// <summary>
        /// Clears all the positions in functional area. Do not use this method
        /// in conjunction with quadrant reports.
        /// </summary>
        /// <remarks>
        /// If this method is used with quadrant reports it may lead to unexpected behavior due
        /// to the <see href="http://msdn.microsoft.com/de-de/library/system.collections.generic.ilist%281VS.85%29.aspx">IList</see>
        /// implementation of base class <seealso cref="FunctionalArea"/>.
        /// </remarks> 
        public override void ClearAllPositions()
        {
            // The whole loop runs before the base clear, so a non-well position throws after
            // earlier contents are already removed.
            foreach (Position p in this.Positions)
            {
                Well well = p.Allocation as Well;
                if (well == null)
                {
                    throw new InvalidOperationException("Allocation must be a well!");
                }

                this.RemoveContent(well.Content);
                well.Content = null;
                p.FunctionalArea = null;
            }

            base.ClearAllPositions();
        }

        public override void CopyTo(FunctionalArea target)
        {
            base.CopyTo(target);

            // Throws NullReferenceException if target is not a ContentArea.
            var target1 = target as ContentArea;
            // Unlike the positions, contents and groups replace what the target held; the items
            // are shared and not cloned.
            target1._contentList.Clear();

            foreach (Content s in this.ContentList)
            {
                target1._contentList.Add(s);
            }

            target1._positionGroups.Clear();

            foreach (PositionGroup pg in this.PositionGroups)
            {
                target1._positionGroups.Add(pg);
            }
        }
    }
}
