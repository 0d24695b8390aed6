/*
 * Manages storage positions in a project: each added position receives a StorageContent, position
 * groups are treated as StorageDefinitions, and the area offers lookups linking samples, sample
 * groups and transport sources to the definitions and contents that hold them. RearrangePositions
 * first unlinks every stored sample and clears all definition positions, then lets each definition
 * re-place its positions and runs the project's StorageDefinition validator on each one. The
 * sample sources offered to storage are read from the project's SampleArea on each access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain.FunctionalAreas
{
    public class StorageArea : ContentArea
    {
        /// <summary>
        /// Only StorageContent is accepted as content for this area; any other type argument yields
        /// false.
        /// </summary>
        protected override Boolean CheckContent<T>()
        {
            return typeof(T) == typeof(StorageContent);
        }

        #region Constructors

        public StorageArea()
        {
            this.DisplayName = "Storage";
            this.ObjectId = Guid.NewGuid();
        }

        #endregion

        /// <summary>
        /// Returns a fresh area with a new ObjectId and the default name rather than a copy of this
        /// one; CopyTo is what carries state and identity over.
        /// </summary>
        public override object Clone()
        {
            return new StorageArea();
        }

        public override void CopyTo(FunctionalArea target)
        {
            base.CopyTo(target);
            // After the base copy the target takes this area's ObjectId, so the copy and the
            // original share one identity.
            target.ObjectId = this.ObjectId;
        }

        public Boolean IsSampleGroupAlreadyInUse(SampleGroup sampleGroup)
        {
            // The foreach casts every position group to StorageDefinition, so a group of any other
            // type throws InvalidCastException here and in the other loops of this class.
            foreach (StorageDefinition positionGroup in this.PositionGroups)
            {
                if (positionGroup.HasSample &&
                    positionGroup.GetSampleComponent().Source == sampleGroup)
                {
                    return true;
                }
            }
            return false;
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);
            StorageContent storage = this.AddContent<StorageContent>(positionToAdd);
            // The count is taken after AddContent, so it numbers the new content; with two
            // contents already present, the new one gets the default storage name followed by 3.
            storage.DisplayName = String.Format("{0} " + this.ContentList.Count, TextService.Instance.GetDefaultNameForToken("Storage"));

        }
        public override void RemovePositionGroup(PositionGroup groupToRemove)
        {
            // The group must be a StorageDefinition, otherwise the cast yields null and the next
            // call throws; components and content are cleared while the group is still attached,
            // before the base removal.
            StorageDefinition definition = groupToRemove as StorageDefinition;
            definition.ClearComponents();
            definition.ClearContent();
            base.RemovePositionGroup(groupToRemove);
        }

        public ReadOnlyCollection<ITransportSource> SampleSources
        {
            get
            {
                List<ITransportSource> result = new List<ITransportSource>();
                // Yields an empty collection when the project has no SampleArea; the list is
                // rebuilt on every access, so a collection already returned does not follow later
                // changes to the sample area.
                SampleArea sampleArea = this.Project.FindFunctionalArea<SampleArea>();
                if (sampleArea != null)
                {
                    foreach (SampleGroup sampleGroup in sampleArea.PositionGroups)
                    {
                        result.Add(sampleGroup);
                    }
                }

                return result.AsReadOnly();
            }
        }
        /// <summary>
        /// Rearranges all Storage Definition Positions for this StorageArea in groups
        /// </summary>
        /// <returns> true if all positions can be arranged and no validation errors occurred.</returns>
        public Boolean RearrangePositions(Position targetPos = null)
        {
            Boolean result = true;
            // Every definition is cleared before any is rearranged, so each rearrangement starts
            // from storage wells that no longer reference a sample.
            this.ClearStorageDefinitionPositions();
            foreach (StorageDefinition storageDefinition in this.PositionGroups)
            {
                // A failing definition sets the result to false, but the loop goes on, so every
                // definition is still rearranged.
                if (!storageDefinition.RearrangePositions(targetPos))
                {
                    result = false;
                }

            }
            if (this.PositionGroups.Count > 0)
            {
                foreach (StorageDefinition storageDefinition in this.PositionGroups)
                {
                    IValidator validator = this._project.GetValidationEngine().GetValidator<StorageDefinition>();
                    // The validator's outcome is not read here, so the returned flag comes from
                    // the rearrangement loop alone.
                    validator.Validate(storageDefinition);
                }
            }
            return result;
        }
        /// <summary>
        /// Clears all Storage Definition Positions for this StorageArea.
        /// </summary>
        public void ClearStorageDefinitionPositions()
        {

            foreach (StorageDefinition storageDefinition in this.PositionGroups)
            {
                foreach (Position position in storageDefinition.Positions)
                {
                    // Only well allocations holding StorageContent lose their sample reference;
                    // other allocations stay as they are before the definition's positions are
                    // cleared.
                    Well storageDefinitionWell = position.Allocation as Well;
                    if (storageDefinitionWell != null)
                    {
                        StorageContent wellContent = storageDefinitionWell.Content as StorageContent;

                        if (wellContent != null)
                        {
                            wellContent.SampleContent = null;
                        }

                    }
                }
                storageDefinition.ClearPositions();
            }
        }
        /// <summary>
        /// Returns Null if the Position belongs to zero or more than one StorageDefinitions, otherwise returns Position's StorageDefinition. 
        /// </summary>
        /// <returns>The Position's StorageDefinition or Null</returns>
        public StorageDefinition FindStorageDefinitionForPosition(Position position)
        {
            List<StorageDefinition> foundDefinitions = new List<StorageDefinition>();
            foreach (PositionGroup pg in position.PositionGroups)
            {
                if (pg is StorageDefinition)
                {
                    foundDefinitions.Add(pg as StorageDefinition);
                }
            }
            // Zero matching definitions and several matching definitions both give null, so
            // callers cannot tell an unassigned position from an ambiguous one.
            if (foundDefinitions.Count == 1)
            {
                return foundDefinitions[0];
            }
            return null;

        }
        public ReadOnlyCollection<StorageContent> FindStorageContentForSample(Sample sample)
        {
            List<StorageContent> result = new List<StorageContent>();

            foreach (StorageDefinition storageDefinition in this.PositionGroups)
            {
                // The definition is read through ITransportTarget to get its content list;
                // contents of other types are skipped, and each storage content's SampleContent is
                // compared with the given sample.
                var contents = ((ITransportTarget)storageDefinition).ContentList
                    .Where(p => p is StorageContent && ((StorageContent)p).SampleContent == sample)
                    .Select(p => p as StorageContent);
                result.AddRange(contents);
            }

            return result.AsReadOnly();
        }
        public ReadOnlyCollection<StorageDefinition> FindStorageDefinitionsForSampleGroup(PositionGroup positionGroup)
        {
            // Keeps each definition that has at least one component whose Source is the given
            // group, in PositionGroups order; the next method applies the same test to any
            // transport source.
            return this.PositionGroups.Cast<StorageDefinition>()
                .Select(definition => new { definition, foundCount = definition.Components.Where(component => component.Source == positionGroup).Count() })
                .Where(c => c.foundCount > 0)
                .Select(c => c.definition)
                .ToList()
                .AsReadOnly();
        }
        public ReadOnlyCollection<StorageDefinition> FindStorageDefinitionsForComponent(ITransportSource source)
        {
            return this.PositionGroups.Cast<StorageDefinition>()
                .Select(definition => new { definition, foundCount = definition.Components.Where(component => component.Source == source).Count() })
                .Where(c => c.foundCount > 0)
                .Select(c => c.definition)
                .ToList()
                .AsReadOnly();
        }
    }
}
