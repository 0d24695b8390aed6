/*
 * Sample is a content that acts as a transport source and carries an Id and a concentration, which
 * starts at 1.0. When the concentration of a non-clone changes, the setter walks the outgoing
 * transports from each position group of its well. Along that chain it rearranges every dilution
 * base it reaches. Viscosity comes from the sample group that holds the well's position, not from
 * the stored value. Clone sets IsClone before CopyTo, so copying the concentration does not set
 * off that walk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Represents a freshly prepared sample that has not yet been used for any kind of technical steps.
    /// </summary>
    [Serializable()]
    public class Sample : Content, ITransportSource
    {
        private string _id;
        protected double _concentration = 1.0;

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="Sample"/> class.
        /// </summary>
        public Sample()
        {
            // A new identifier for each instance, clones included, since Clone also goes through
            // this constructor.
            ObjectId = Guid.NewGuid();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public virtual string Id
        {
            get { return _id; }
            set
            {
                // Id is always stored after Validator.RemoveSpecialCharactersFromString has run on
                // it.
                value = Validator.RemoveSpecialCharactersFromString(value);
                _id = value;
            }
        }

        /// <summary>
        /// Gets or sets the concentration.
        /// </summary>
        /// <value>The concentration.</value>
        public virtual double Concentration
        {
            get { return _concentration; }
            set
            {
                // Setting the same value again returns early, so no dilution bases are rearranged.
                if (_concentration == value)
                {
                    return;
                }
                _concentration = value;

                // A clone keeps the new value but changes nothing downstream.
                if (IsClone)
                {
                    return;
                }

                // Well must be set; with no position or no position groups, only the value is
                // stored. FunctionalArea and its Project are used without checks below.
                if (Well.Position != null && Well.Position.PositionGroups.Count > 0)
                {
                    var positionGroups = Well.Position.PositionGroups;

                    foreach (var positionGroup in positionGroups)
                    {
                        var nextTransports = FunctionalArea.Project.FindFluidTransportsForPositionGroup(positionGroup, FluidTransportDirection.Outgoing);
                        UpdateDilutionBasesOnConcentrationChangeRecursive(nextTransports);
                    }
                }
            }
        }

        private void UpdateDilutionBasesOnConcentrationChangeRecursive(ReadOnlyCollection<FluidTransport> transports)
        {
            foreach (var t in transports)
            {
                // Recursion goes only through targets that are dilution bases; any other target
                // ends that branch. Each base is rearranged before its own outgoing transports are
                // visited.
                if (t.Target is DilutionBase)
                {
                    (t.Target as DilutionBase).RearrangePositions();
                    UpdateDilutionBasesOnConcentrationChangeRecursive(t.Target.FindFluidTransports(FluidTransportDirection.Outgoing));
                }
            }
        }
        #endregion

        #region ContentList
        /// <summary>
        /// Gets the content list.
        /// </summary>
        /// <value>The content list.</value>
        public virtual ReadOnlyCollection<Content> ContentList
        {
            get
            {
                // A new one-element list holding this sample on each call, so Sample and Mix
                // targets can be read through the same ContentList.
                return new List<Content>() { this }.AsReadOnly();
            }
        }
        #endregion

        #region ITransportSource Members

        public string SourceName
        {
            get { return this.DisplayName; }
        }

        public string FunctionName
        {
            get { return this.FunctionalArea.DisplayName; }
        }

        public string StartDisplayCoordinate
        {
            // The plate coordinate and position coordinate joined by a dot; Well, Position and
            // Plate must all be set.
            get { return Well.Position.Plate.DisplayCoordinate + "." + Well.Position.DisplayCoordinate; }
        }

        public int DefaultVolume
        {
            get { return 0; }
        }

        public override Viscosity Viscosity
        {
            get
            {
                // Outside a sample area, or when no group holds the position, the result is
                // Viscosity.Viscous, whatever value was stored.
                var functionalArea = FunctionalArea as SampleArea;

                if (functionalArea != null)
                {
                    SampleGroup group = null;
                    // Each position group of the area is cast to SampleGroup by the foreach, and
                    // the first group that contains the well's position wins.
                    foreach (SampleGroup positionGroup in functionalArea.PositionGroups)
                    {
                        if (positionGroup.Positions.Contains(Well.Position))
                        {
                            group = positionGroup;
                            break;
                        }
                    }

                    if (group != null)
                    {
                        return group.Viscosity;
                    }
                    return Viscosity.Viscous;
                }
                return Viscosity.Viscous;
            }
        }

        #endregion

        #region Copy
        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="target">The target.</param>
        public override void CopyTo(Content target)
        {
            // The base copy runs first so that Well and FunctionalArea are in place before the
            // Concentration setter, which reads them on a non-clone target. The casts below throw
            // if the target is not a Sample.
            base.CopyTo(target);
            ((Sample)target).Concentration = this.Concentration;
            ((Sample)target).Id = this.Id;
        }
        #endregion

        #region ICloneable Members
        public override object Clone()
        {
            var newInstance = new Sample();
            newInstance.IsClone = true;
            CopyTo(newInstance);
            return newInstance;
        }
        #endregion
    }
}
