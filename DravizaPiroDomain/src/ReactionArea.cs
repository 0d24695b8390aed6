using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Draviza.Common;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
	/// <summary>
	/// Used to define where all other functional area content is placed.
	/// </summary>
	[Serializable()]
	public class ReactionArea : ContentArea
	{
		/// <summary>
		/// The constructor gives each new reaction area its own ObjectId and sets "Reactions" as
		/// its display name.
		/// </summary>
		public ReactionArea()
		{
			this.DisplayName = "Reactions";
			//Required for Pluggbox-Entity
			this.ObjectId = Guid.NewGuid();
		}

		public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
		{
			// The base call has to run first because AddContent needs the position to already be
			// registered with the area.
			base.AddPosition(positionToAdd, addFunctionalAreaRules);

			ReactionContent newReactionContent = this.AddContent<ReactionContent>(positionToAdd);

			// The name is numbered from ContentList.Count after the add, so the first content is
			// "Reaction 1". After a removal, numbers can repeat.
			newReactionContent.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Reaction"), this.ContentList.Count);
		}

		private bool _isAutoArrange;
		public bool IsAutoArrange
		{
			get
			{
				return this._isAutoArrange;
			}

			set
			{
				// The flag is set only on a false-to-true change. Setting true while already true,
				// or setting false, leaves it false.
				this._autoArrangeChangedToTrue = this._isAutoArrange ? false : value;
				this._isAutoArrange = value;

				//If the _autoArrangeChangedToTrue is true, So someone has clicked the autoarrange checkbox.
				//This means the _lastPositionOnArea, should only be set when the user clicks the checkbox
				if (_autoArrangeChangedToTrue)
				{
					// The first current position is saved so Expand and CanAddPositions can still
					// find a plate after every position has been removed.
					if (Positions.Count > 0)
					{
						_lastPositionOnArea = Positions[0];
					}
				}
			}
		}

		/// <summary>
		/// The group is assumed to be a ReactionDefinition. Any other type makes the cast return
		/// null, and the next line throws.
		/// </summary>
		public override void RemovePositionGroup(PositionGroup groupToRemove)
		{
			ReactionDefinition reactionToRemove = groupToRemove as ReactionDefinition;
			// Components and content are cleared before the base removes the group, so no content
			// still refers to a definition that is gone.
			reactionToRemove.ClearComponents();
			reactionToRemove.ClearContent();

			base.RemovePositionGroup(groupToRemove);
		}

		public override object Clone()
		{
			ReactionArea clone = new ReactionArea();
			// IsClone is set before CopyTo, so the base copy logic can already see that the target
			// is a clone.
			clone.IsClone = true;
			this.CopyTo(clone);
			return clone;
		}

		/// <summary>
		/// Copies the current instance to the given reaction area.
		/// </summary>
		/// <param name="target">The target for copying.</param>
		public override void CopyTo(FunctionalArea target)
		{
			base.CopyTo(target);
			// The target must be a ReactionArea. Any other type gives null, and the field copies
			// that follow throw.
			ReactionArea myClone = target as ReactionArea;
			myClone._isAutoArrange = this._isAutoArrange;
			myClone._autoArrangeChangedToTrue = this._autoArrangeChangedToTrue;
			// The saved position is copied as a reference, so the clone and the source share the
			// same Position object.
			myClone._lastPositionOnArea = this._lastPositionOnArea;
		}

		protected override bool CheckContent<T>()
		{
			// Only ReactionContent may be added to this area.
			return typeof(T) == typeof(ReactionContent);
		}

		/// <summary>
		/// Defines which area can act as a source for reactions (used for transports).
		/// </summary>
		public ReadOnlyCollection<ITransportSource> ReactionSources
		{
			get
			{
				// Create a list of all component types which can serve as a source for a reaction.
				List<ITransportSource> reactionSources = new List<ITransportSource>();

				// Each area is optional. A missing area adds nothing, and the list may end up
				// empty.
				MixArea _mixArea = this.Project.FindFunctionalArea<MixArea>();
				DiluentArea _diluentArea = this.Project.FindFunctionalArea<DiluentArea>();
				ReagentsArea _reagentsArea = this.Project.FindFunctionalArea<ReagentsArea>();

				if (_mixArea != null)
				{
					// The order is mixes, then diluents, then reagents. Callers see the sources in
					// that order.
					foreach (Mix component in _mixArea.ContentList)
					{
						reactionSources.Add(component);
					}
				}

				if (_diluentArea != null)
				{
					foreach (Diluent component in _diluentArea.ContentList)
					{
						reactionSources.Add(component);
					}
				}

				if (_reagentsArea != null)
				{
					foreach (Reagent component in _reagentsArea.ContentList)
					{
						reactionSources.Add(component);
					}
				}
				return reactionSources.AsReadOnly();
			}
		}

		/// <summary>
		/// Defines which area can act as a source for a sample (used for transports).
		/// </summary>
		public ReadOnlyCollection<ITransportSource> SampleSources
		{
			get
			{
				// Create a list of all component types which can serve as a source for a sample.
				List<ITransportSource> sampleSources = new List<ITransportSource>();

				// These are optional too. Sample, standard, normalization and dilution areas
				// contribute their position groups, while diluents contribute their content items.
				var sampleArea = this.Project.FindFunctionalArea<SampleArea>();
				var diluentArea = this.Project.FindFunctionalArea<DiluentArea>();
				var standardArea = this.Project.FindFunctionalArea<StandardArea>();
				var normalizationArea = this.Project.FindFunctionalArea<NormalizationArea>();
				var dilutionArea = this.Project.FindFunctionalArea<DilutionArea>();

				if (sampleArea != null)
				{
					foreach (SampleGroup sampleGroup in sampleArea.PositionGroups)
					{
						sampleSources.Add(sampleGroup);
					}
				}

				if (diluentArea != null)
				{
					foreach (Diluent diluent in diluentArea.ContentList)
					{
						sampleSources.Add(diluent);
					}
				}

				if (standardArea != null)
				{
					foreach (StandardDefinition standardDefinition in standardArea.PositionGroups)
					{
						sampleSources.Add(standardDefinition);
					}
				}

				if (normalizationArea != null)
				{
					foreach (NormalizationDefinition normalizationDefinition in normalizationArea.PositionGroups)
					{
						sampleSources.Add(normalizationDefinition);
					}
				}

				if (dilutionArea != null)
				{
					foreach (DilutionDefinition dilutionDefintion in dilutionArea.PositionGroups)
					{
						sampleSources.Add(dilutionDefintion);
					}
				}
				return sampleSources.AsReadOnly();
			}
		}

		/// <summary>
		/// Rearranges all positions for every reaction defintion.
		/// </summary>
		/// <param name="targetPos">The target position (optional) for starting the arrangement. If none is given, the start position will be A1.</param>
		/// <returns>True, if all positions have been arranged, otherwise False</returns>
		public bool RearrangePositions(Position targetPos = null)
		{
			bool success = true;

			// Clear all reaction content. Let ReactionDefinitions do the rearrangement.
			this.ClearReactionPositions();

			foreach (ReactionDefinition reactionDefinition in this.PositionGroups)
			{
				// The loop does not stop at the first failure, so every definition still gets a
				// chance to arrange.
				bool definitionArranged = reactionDefinition.RearrangePositions(targetPos);

				// Remember if RearrangePositions failed for any reaction definition.
				if (definitionArranged == false)
				{
					success = false;
				}
			}

			// With auto-arrange on, positions no reaction uses are trimmed. At most one position
			// is never trimmed.
			if (this.IsAutoArrange && this.Positions.Count > 1)
			{
				// Positions are gathered first and removed afterwards, because removing while
				// enumerating Positions would break the enumeration.
				List<Position> positionsToRemove = new List<Position>();
				foreach (var position in this.Positions)
				{
					// A position shared by two or more reaction definitions also returns null
					// here, so it is removed as well.
					if (this.FindReactionDefinitionForPosition(position) == null)
					{
						positionsToRemove.Add(position);
					}
				}
				foreach (var position in positionsToRemove)
				{
					this.RemovePosition(position);
					if (this.Positions.Count < 1)
					{
						// The last removed position is remembered so Expand still has a plate to
						// start from once the area is empty.
						_lastPositionOnArea = position;
					}
				}
			}

			// Validate all ReactionDefinitions
			if (this.PositionGroups.Count > 0)
			{
				foreach (ReactionDefinition reactionDefinition in this.PositionGroups)
				{
					// Every definition is validated after the rearrangement, whether or not it
					// succeeded.
					var validator = _project.GetValidationEngine().GetValidator<ReactionDefinition>();
					validator.Validate(reactionDefinition);
				}
			}

			return success;
		}

		/// <summary>
		/// Clears all ReactionContent from all ReactionDefinitions withouth clearing the position group.
		/// </summary>
		public void ClearReactionPositions()
		{
			foreach (ReactionDefinition reactionDefinition in this.PositionGroups)
			{
				// Sticky definitions keep their positions, and only the sample link in each well
				// is dropped. Every such well must hold ReactionContent, or the casts below yield
				// null and throw.
				if (reactionDefinition.IsSticky)
				{
					foreach (Position position in reactionDefinition.Positions)
					{
						Well well = position.Allocation as Well;
						ReactionContent reactionContent = well.Content as ReactionContent;
						reactionContent.SampleContent = null;
					}
				}
				else
				{
					reactionDefinition.ClearPositions();
				}
			}
		}

		/// <summary>
		/// Determines the reaction (the functionality) for a given position.
		/// </summary>
		/// <param name="position">The position for which the reaction definition should be found.</param>
		/// <returns>The reaction definition for the given position.</returns>
		public ReactionDefinition FindReactionDefinitionForPosition(Position position)
		{
			List<ReactionDefinition> reactionDefinitions = new List<ReactionDefinition>();
			foreach (PositionGroup positionGroup in position.PositionGroups)
			{
				var reactionDefinition = positionGroup as ReactionDefinition;
				if (reactionDefinition != null)
				{
					reactionDefinitions.Add(reactionDefinition);
				}
			}
			// This returns null both when no reaction definition is found and when several are, so
			// it only gives an answer when exactly one definition owns the position.
			if (reactionDefinitions.Count == 1)
			{
				return reactionDefinitions[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Determines the reaction content for a given sample.
		/// </summary>
		/// <param name="sample">The sample which should be used to find the reaction content.</param>
		/// <returns>The reaction content which contains the given reaction content.</returns>
		public ReadOnlyCollection<ReactionContent> FindReactionContentForSample(Sample sample)
		{
			// Determine reaction definition
			List<ReactionContent> reactionContents = new List<ReactionContent>();
			foreach (ReactionDefinition reactionDefinition in this.PositionGroups)
			{
				// Content is matched by reference against the sample. Non-reaction content is
				// skipped.
				var newContent = from p in ((ITransportTarget)reactionDefinition).ContentList
								 where p as ReactionContent != null && ((ReactionContent)p).SampleContent == sample
								 select p as ReactionContent;

				reactionContents.AddRange(newContent);
			}
			return reactionContents.AsReadOnly();
		}

		/// <summary>
		/// Finds reaction definitions for a given positionGroup.
		/// </summary>
		/// <param name="positionGroup">The position group which should be used to find the reaction definition.</param>
		/// <returns>The reaction definition for the given sample group.</returns>
		public ReadOnlyCollection<ReactionDefinition> FindReactionDefinitionsForSampleGroup(PositionGroup positionGroup)
		{
            // Every position group is assumed to be a ReactionDefinition, otherwise Cast throws.
            // The source is compared by reference.
            return (from reaction in PositionGroups.Cast<ReactionDefinition>()
                    let foundCount = (from component in reaction.Components where component.Source == positionGroup select component).Count()
                    where foundCount > 0
                    select reaction).ToList().AsReadOnly();
		}

		/// <summary>
		/// Gets a collection of reaction definitions for a standard definition.
		/// </summary>
		/// <param name="positionGroup">The standard definition.</param>
		/// <returns>A collection of reaction definitions which contain the standard definition</returns>
		public ReadOnlyCollection<ReactionDefinition> FindReactionDefinitionsForStandardDefinition(PositionGroup positionGroup)
		{
            return (from reaction in PositionGroups.Cast<ReactionDefinition>()
                    let foundCount = (from component in reaction.Components where component.Source == positionGroup select component).Count()
                    where foundCount > 0
                    select reaction).ToList().AsReadOnly();
		}

		/// <summary>
		/// Gets a collection of reaction definitions for a component.
		/// </summary>
		/// <param name="source">The component.</param>
		/// <returns>A collection of reaction definitions which contain the component</returns>
		public ReadOnlyCollection<ReactionDefinition> FindReactionDefinitionsForComponent(ITransportSource source)
		{
            return (from reaction in PositionGroups.Cast<ReactionDefinition>()
                    let foundCount = (from component in reaction.Components where component.Source == source select component).Count()
                    where foundCount > 0
                    select reaction).ToList().AsReadOnly();
		}

		/// <summary>
		/// Throws when auto-arrange is off. Start positions are tried in this order: an existing
		/// position, then the target, then the last remembered position.
		/// </summary>
		public void Expand(int numberOfPositions, Position targetPosition = null)
		{
			if (!this.IsAutoArrange)
			{
				throw new InvalidOperationException("noAutoArrangeArea");
			}
			Position startPos = null;
			if (this.Positions.Count > 0)
			{
				startPos = this.Positions[0];
			}
			else if (targetPosition != null)
			{
				startPos = targetPosition;
			}
			else if (Positions.Count < 1 && targetPosition == null)
			{
				startPos = _lastPositionOnArea;
			}

			// startPos is null when the area is empty and no position has ever been remembered, so
			// this line throws. CanAddPositions checks that case first.
			Plate plate = startPos.Plate;
			// New positions are taken from the start plate only, and may be fewer than requested.
			ReadOnlyCollection<Position> positions = plate.GetNextFreePositions(numberOfPositions);
			this.AddPositionRange(positions);
		}

		public bool CanAddPositions(int numberOfPositions, Position targetPosition = null)
		{
			// Free positions already in the area are enough, so no expansion is checked.
			if (this.CountFreePositions >= numberOfPositions)
			{
				return true;
			}

			if (IsAutoArrange)
			{
				if (Positions.Count < 1 && targetPosition == null && _lastPositionOnArea == null)
				{
					throw new InvalidOperationException("Unable to expand area when no position is given.");
				}

				Plate plate = null;
				if (this.Positions.Count > 0)
				{
					plate = this.Positions[0].Plate;
				}
				else if (targetPosition != null)
				{
					plate = targetPosition.Plate;
				}
				else if (_lastPositionOnArea != null)
				{
					plate = _lastPositionOnArea.Plate;
				}

				// Example: 10 requested with 4 free means 6 more positions must be available on
				// the plate.
				int missingPositions = numberOfPositions - this.CountFreePositions;
				ReadOnlyCollection<Position> extensionPump = plate.GetNextFreePositions(missingPositions);
				if (extensionPump.Count < missingPositions)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		private bool _autoArrangeChangedToTrue;
		private Position _lastPositionOnArea;

		/// <summary>
		/// Checks if only fixed reactions exist with undefined postions.
		/// If so no new position will be created
		/// </summary>
		public bool OnlyFixedReactionsExisting
		{
			get
			{
				// False when there are no reaction definitions at all.
				if (PositionGroups == null || PositionGroups.Count < 1)
				{
					return false;
				}
				else
				{
					bool onlyFixedReactionDefinition = true;
					foreach (ReactionDefinition reactionDefinition in PositionGroups)
					{
						if (!reactionDefinition.IsSticky)
						{
							onlyFixedReactionDefinition = false;
							break;
						}
					}
					if (onlyFixedReactionDefinition)
					{
						foreach (var position in this.Positions)
						{
							// Any position with no group is still unassigned, so the answer
							// becomes false.
							if (position.PositionGroups.Count == 0)
							{
								onlyFixedReactionDefinition = false;
								break;
							}
						}

					}
					return onlyFixedReactionDefinition;
				}
			}
		}

		/// <summary>
		/// Returns a list of plates occupied by reaction positions.
		/// </summary>
		public ReadOnlyCollection<Plate> FindPlatesForReactionArea
		{
			get
			{
				// The HashSet removes duplicates when several positions sit on the same plate.
				HashSet<Plate> platesForReaction = new HashSet<Plate>();

				// Fill the hash set with all plates of all reaction positions.
				foreach (var reactionPosition in this.Positions)
				{
					platesForReaction.Add(reactionPosition.Plate);
				}
				// Copy the distinct list into the target list and convert it to a read only collection.
				return platesForReaction.ToList().AsReadOnly();
			}
		}
	}
}
