/*
 * Describes one reaction group: the reaction wells it occupies and the components, drawn from
 * samples, reagents and mixes, that are dispensed into them. IsSourceValid decides which sources
 * may still be added, and MarkFirstSample flags the first component whose source is a sample
 * source. The rearrange methods give each sample content RepeatCount consecutive reaction wells,
 * either reusing the current positions (sticky) or claiming fresh free positions on a single plate
 * (movable). Any change to the components or the repeat count makes every standard definition in
 * the project recalculate its content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// _area is cast to ReactionArea in several places, so sources are checked and samples marked
    /// only for a definition placed in a ReactionArea.
    /// </summary>
    [Serializable]
    [SuppressMessage("projectmvc.csharp.codeAnalysis.naming", "CA2243:AttributeStringLiteralsShouldParseCorrectly", Justification = "Not needed for build")]
    public class ReactionDefinition : StorageDefinition
    {
        /// <summary>
        /// A sticky definition keeps its wells when samples are rearranged; together with
        /// sample-less dispensation it accepts a mix or reagent into wells without any sample.
        /// </summary>
        private bool _isSticky = false;
        private bool _shouldAllowMixDispensationWithoutSamples = false;

        /// <summary>
        /// Number of reaction wells each sample content fills; starts at 1 and has no range check.
        /// </summary>
        protected int _repeatCount = 1;

        public bool IsReplicatesMultidispensingEnabled { get; set; }

        public bool IsComprehensiveMultidispensingEnabled { get; set; }
        public int SampleMultidispensationZOffset { get; set; }
        public int SampleMultidispensationXOffset { get; set; }
        public int SampleMultidispensationYOffset { get; set; }


        public ReactionDefinition()
        {
            ObjectId = System.Guid.NewGuid();
        }

        #region Properties
        public bool IsSticky
        {
            get { return _isSticky; }
            set { _isSticky = value; }
        }

        public bool IsMultidispensingReaction
        {
            get
            {
                if (IsReplicatesMultidispensingEnabled || IsComprehensiveMultidispensingEnabled)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public int RepeatCount
        {
            get { return _repeatCount; }
            set
            {
                // Every standard definition recalculates after each assignment, even when the
                // value is unchanged.
                _repeatCount = value;
                RecalculateStandards();
            }
        }

        public bool ShouldAllowMixDispensationWithoutSamples
        {
            get
            {
                return _shouldAllowMixDispensationWithoutSamples;
            }

            set
            {
                _shouldAllowMixDispensationWithoutSamples = value;
            }
        }

        #endregion

        #region Methods

        public override void ClearComponents()
        {
            base.ClearComponents();
            RecalculateStandards();
        }

        public bool IsSourceValid(ITransportSource source)
        {
            // Sticky mode with sample-less dispensation: only an unused Mix or Reagent is valid,
            // and a further Mix is refused once the definition has one.
            if (IsSticky && ShouldAllowMixDispensationWithoutSamples)
            {
                //A sticky Mix doesn't need a sample at all, thus the Mix itself can be tested for invalidity
                if (HasMix && source is Mix)
                {
                    return false;
                }
                //In case no sample is mixed to a sticky Mix, the ReactionDefition has to be tested for invalidity as a whole
                if (HasSource(source))
                {
                    return false;
                }
                if (!(source is Mix || source is Reagent))
                {
                    return false;
                }
                return true;
            }
            else
            {
                // Otherwise the source must be listed by the ReactionArea as a reaction or sample
                // source; a detached definition accepts nothing.
                if (_area != null)
                {
                    if (((ReactionArea)_area).ReactionSources.Contains(source) || ((ReactionArea)_area).SampleSources.Contains(source))
                    {
                        // With a sample already present, an unused source listed as both sample
                        // and reaction source stays valid, while one listed only as a sample
                        // source is refused. For example, an unused reagent listed only in
                        // ReactionSources gives true, a sample-only source gives false, and any
                        // source already used gives false.
                        if (HasSample && ((ReactionArea)_area).SampleSources.Contains(source) && ((ReactionArea)_area).ReactionSources.Contains(source) && !HasSource(source))
                        {
                            return true;
                        }
                        //mark source as invalid when another sample source is already used in the reaction definition
                        if (HasSample && ((ReactionArea)_area).SampleSources.Contains(source))
                        {
                            return false;
                        }
                        //mark source as valid when it is not already used in the ReactionDefinition
                        if (!HasSource(source))
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }

        public override void AddPosition(Position position, int insertAt = -1)
        {
            // The check walks every group in the area, this definition included, so adding a
            // position it already holds throws too.
            if (PositionIsUsedInAnotherReaction(position))
            {
                throw new ArgumentException("Attempt to add a reaction position to multliple reactions!");
            }
            base.AddPosition(position, insertAt);
        }

        private bool PositionIsUsedInAnotherReaction(Position position)
        {
            bool found = false;

            // The foreach casts each position group of the area to ReactionDefinition and stops at
            // the first one holding the position.
            foreach (ReactionDefinition reaction in _area.PositionGroups)
            {
                if (reaction.Positions.Contains(position))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        internal void RecalculateStandards()
        {
            // A detached definition, or a project without a StandardArea, skips the recalculation.
            if (_area != null)
            {
                StandardArea standardFunctionalDefinition = _area.Project.FindFunctionalArea<StandardArea>();
                if (standardFunctionalDefinition != null)
                {
                    foreach (StandardDefinition sd in standardFunctionalDefinition.PositionGroups)
                    {
                        sd.ReacalculateContent();
                    }
                }
            }
        }

        public override void AddComponent(StorageComponent componentToAdd, int insertAt = -1)
        {
            // A component already bound to a definition is refused; otherwise it is inserted at
            // insertAt, or appended for -1.
            if (componentToAdd.Definition != null)
            {
                throw new ArgumentException("The component is already member of another reaction!");
            }

            if (insertAt == -1)
            {
                _components.Add(componentToAdd);
            }
            else
            {
                _components.Insert(insertAt, componentToAdd);
            }

            if (_area != null)
            {
                _area.Project.RegisterFluidTransport(componentToAdd);
            }

            componentToAdd.Target = this;
            componentToAdd.Definition = this;
            componentToAdd.DisplayName = DisplayName;
            // A component left at volume 0 takes its source's default, e.g. a Mix's
            // VolumePerReaction; this requires the source to be set.
            if (componentToAdd.Volume == 0)
            {
                componentToAdd.Volume = componentToAdd.Source.DefaultVolume;
            }
            // Re-marks the sample, so an added sample source becomes the sample unless an earlier
            // component holds that role.
            MarkFirstSample();
            RecalculateStandards();
            // Validation is skipped while the definition or the component is a clone, and when the
            // definition has no content area.
            if (this.ContentArea != null && !IsClone && !componentToAdd.IsClone)
            {
                Project project = this.ContentArea.Project;
                IValidator validator = project.GetValidationEngine().GetValidatorForObject(this);
                validator.Validate(this);
            }
        }

        public override void RemoveComponent(StorageComponent componentToRemove)
        {
            base.RemoveComponent(componentToRemove);
            // Re-marking passes the sample role to the next component in order whose source is a
            // sample source.
            MarkFirstSample();
            RecalculateStandards();
        }

        public override void RemoveAllComponents()
        {
            base.RemoveAllComponents();
            RecalculateStandards();
        }

        public override bool HasLowerPositionsThanSamples
        {
            get
            {
                // A position-group sample needs its position count times RepeatCount wells: 8
                // sample positions with RepeatCount 3 need 24, so 20 reaction positions report
                // true. A single content sample needs RepeatCount wells. Any other source type, or
                // no sample, gives false.
                if (HasSample)
                {
                    StorageComponent storageComponent = Components.Where(c => c.IsSample).FirstOrDefault();
                    if (storageComponent.Source is PositionGroup)
                    {
                        int reactionSourceCount = ((PositionGroup)storageComponent.Source).Positions.Count;
                        reactionSourceCount *= RepeatCount;
                        if (reactionSourceCount > Positions.Count)
                        {
                            return true;
                        }
                    }
                    else if (storageComponent.Source is Content)
                    {
                        if (Positions.Count < RepeatCount)
                            return true;
                    }
                }
                return false;
            }
        }

        internal override void MarkFirstSample()
        {
            bool firstSampleFound = false;
            // The first component in list order whose source is a sample source is flagged and all
            // others cleared, so at most one flag is set.
            ReactionArea area = _area as ReactionArea;
            foreach (StorageComponent component in Components)
            {
                if (!firstSampleFound && area.SampleSources.Contains(component.Source))
                {
                    firstSampleFound = true;
                    component.IsSample = true;
                }
                else
                {
                    component.IsSample = false;
                }
            }
        }
        public override bool RearrangePositions(Position targetPos = null)
        {
            bool rearrangeSucceeded = true;
            // The sample component's source supplies the contents to spread; with no sample
            // component nothing moves and the result is true.
            ITransportSource source = _components.Where(component => component.IsSample == true).Select(component => component.Source).FirstOrDefault();
            if (source != null)
            {
                // Sticky definitions reuse their current wells; others give them up and claim free
                // ones, passing targetPos on for area expansion.
                if (IsSticky)
                {
                    rearrangeSucceeded = RearrangeStickyPositions(source.ContentList);
                }
                else
                {
                    rearrangeSucceeded = RearrangeMovablePositions(source.ContentList, targetPos);
                }
            }
            return rearrangeSucceeded;
        }

        protected override bool RearrangeStickyPositions(IEnumerable<Content> samples)
        {
            bool rearrangeSucceeded = true;
            // First clears the sample on every content ContentList returns, then walks the samples
            // in order; a DilutionContent without a Sample is skipped and takes no wells.
            foreach (ReactionContent reactionContent in ContentList)
            {
                reactionContent.SampleContent = null;
            }

            int i = 0;
            foreach (Content c in samples)
            {
                if ((!(c is DilutionContent)) || (c as DilutionContent).Sample != null)
                {
                    // Each sample fills RepeatCount consecutive positions: samples A and B with
                    // RepeatCount 2 over three positions give A, A, B, and the fourth slot, having
                    // no position, makes the result false while the wells that fit stay assigned.
                    for (int j = 0; j < RepeatCount; j++)
                    {
                        if (i < Positions.Count)
                        {
                            Position pos = Positions[i];
                            Well well = pos.Allocation as Well;
                            ReactionContent reactionContent = well.Content as ReactionContent;
                            reactionContent.SampleContent = c;
                        }
                        else
                        {
                            rearrangeSucceeded = false;
                        }
                        i++;

                    }
                }
            }
            return rearrangeSucceeded;
        }

        private bool RearrangeMovablePositions(IEnumerable<Content> samples, Position targetPos)
        {
            ReactionArea area = _area as ReactionArea;

            // Every current well's sample is cleared and the position list emptied before new
            // positions are claimed.
            foreach (Position position in Positions)
            {
                if ((position.Allocation as Well).Content is ReactionContent)
                {
                    ((position.Allocation as Well).Content as ReactionContent).SampleContent = null;
                }
            }

            lock (_positions)
            {
                _positions.Clear();
            }

            bool plateChanged = false;
            Plate currentPlate = null;
            Position targetPosition = null;
            Position lastPosition = null;
            // All claimed positions must lie on one plate. When a claimed position falls on
            // another plate, the positions are cleared and the whole assignment restarts from the
            // first sample, searching on from the last position placed before the switch and
            // requiring the new plate.
            do
            {
                plateChanged = false;
                foreach (Content c in samples)
                {
                    if ((!(c is DilutionContent)) || (c as DilutionContent).Sample != null)
                    {
                        for (int i = 0; i < RepeatCount; i++)
                        {
                            Position pos = area.GetNextFreePosition(targetPosition);

                            // With no free position, an auto-arranging area is expanded by one and
                            // searched once more; otherwise, or if that also fails, the method
                            // returns false and keeps the positions claimed so far.
                            if (pos == null)
                            {
                                if (area.IsAutoArrange)
                                {
                                    area.Expand(1, targetPos);
                                    pos = area.GetNextFreePosition(targetPosition);
                                    if (pos == null)
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            if (currentPlate == null)
                            {
                                currentPlate = pos.Plate;
                            }
                            else if (pos.Plate != currentPlate)
                            {
                                ClearPositions();
                                targetPosition = lastPosition;
                                currentPlate = pos.Plate;
                                lastPosition = pos;
                                plateChanged = true;
                                break;
                            }

                            lock (_positions)
                            {
                                _positions.Add(pos);
                            }
                            Well well = pos.Allocation as Well;
                            ReactionContent reactionContent = well.Content as ReactionContent;
                            reactionContent.SampleContent = c;
                            lastPosition = pos;
                        }
                        // Carries the restart out of the sample loop, since the break above leaves
                        // only the repeat loop.
                        if (plateChanged)
                        {
                            break;
                        }
                    }
                }
            } while (plateChanged);

            return true;
        }
        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            // The clone gets its own ObjectId but, through CopyTo, shares the component objects.
            ReactionDefinition clone = new ReactionDefinition();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        public override void CopyTo(PositionGroup clone)
        {
            base.CopyTo(clone);
            ReactionDefinition t = clone as ReactionDefinition;
            // The target must be a ReactionDefinition, and each component is cast to
            // ReactionComponent; the list is refilled with the same component references.
            t._components.Clear();
            foreach (ReactionComponent c in Components)
            {
                t._components.Add(c);
            }
            // Assigned through the property, so RecalculateStandards runs for the clone as well,
            // doing nothing while it has no area.
            t.RepeatCount = RepeatCount;
            t.IsSticky = IsSticky;
            t.ShouldAllowMixDispensationWithoutSamples = ShouldAllowMixDispensationWithoutSamples;

            t.IsReplicatesMultidispensingEnabled = IsReplicatesMultidispensingEnabled;
            t.IsComprehensiveMultidispensingEnabled = IsComprehensiveMultidispensingEnabled;
            t.SampleMultidispensationXOffset = SampleMultidispensationXOffset;
            t.SampleMultidispensationYOffset = SampleMultidispensationYOffset;
            t.SampleMultidispensationZOffset = SampleMultidispensationZOffset;
        }

        public int SampleCount
        {
            get
            {
                // Counts only contents holding a sample, so wells listed for sample-less sticky
                // dispensation are excluded; each content is cast to ReactionContent.
                return ContentList.Where(content => ((ReactionContent)content).SampleContent != null).Count();
            }
        }

        #endregion

        #region Resource Handling

        public override ReadOnlyCollection<Content> ContentList
        {
            get
            {
                List<Content> list = new List<Content>();
                // Built under the positions lock and returned as a snapshot; a position allocated
                // to anything but a Well throws, and wells whose content is not a ReactionContent
                // are skipped.
                lock (_positions)
                {
                    foreach (Position pos in _positions)
                    {
                        Well well = pos.Allocation as Well;
                        if (well == null)
                        {
                            throw new InvalidOperationException("The allocation of a position in a reaction group must be a well.");
                        }
                        if (well.Content is ReactionContent)
                        {
                            ReactionContent reactionContent = well.Content as ReactionContent;
                            if (reactionContent.SampleContent != null)
                            {
                                list.Add(reactionContent);
                            }
                            //When a sticky mix is defined there may not belong any sample to the well content
                            else if (HasSample == false && ShouldAllowMixDispensationWithoutSamples)
                            {
                                list.Add(reactionContent);
                            }
                        }
                    }
                }
                return list.AsReadOnly();
            }
        }

        #endregion
    }
}
