using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain;
using System.Collections.ObjectModel;
using Draviza.Piro.AppController.Interfaces;
using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.AppController.Services.Interfaces.AsyncValidationService;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Common.Utils;

namespace Draviza.Piro.AppController.Services.TransportServices
{
    /// <summary>
    /// This is used to validate the transportation of content from one position to the other. This cannot be used
    /// to validate that actual transportation between Spinnaker and the robot can be made since this is a logical validation
    /// only - i.e. it only determines whether the user is making a sane choice in transporting content.
    /// </summary>
    [Export(typeof(Domain.Services.ITransportValidationService))]
    public class TransportValidationService : ITransportValidationService
    {
        #region IMPORVED / IMPORTED fields & props

        [Import]
        private IApplicationController _appController = null;

        private IAsyncValidationService _asyncValidationService;

        #endregion


        public TransportValidationService()
        {
            // The composition container is read at construction time, so this service must not be
            // created before ApplicationContext has its container set up; Init runs once per
            // instance.
            ApplicationContext applicationContext = ApplicationContext.Context();
            _asyncValidationService = applicationContext.CompositionContainer.GetExportedValue<IAsyncValidationService>();
            _asyncValidationService.Init();
        }
        #region Public methods - Validation Methods

        /// <summary>
        /// A valid source could be an alternative well, this must be validated in another method
        /// </summary>
        /// <param name="sourcePosition"></param>
        /// <returns></returns>
        public bool IsValidSource(Position sourcePosition)
        {
            if (sourcePosition == null)
            {
                return false;
            }

            Well sourceWell = sourcePosition.Allocation as Well;

            if (sourceWell == null || sourceWell.IsAlternativeWell)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Explanation for this method:
        /// When a specific target is set src is the selected target before we will open the wizard
        /// accordingly.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="allSources"></param>
        /// <returns></returns>
        public ReadOnlyCollection<ModelBase> GetValidSourcesForTarget(ModelBase target, IEnumerable<ModelBase> allSources)
        {
            // Performance improvement! Do fast precheck instead of doing full logic validation
            if (target == null || 
                allSources.Contains(target) || 
                (this._appController.GetCurrentProject() != null && this._appController.GetCurrentProject().IsPasswordProtected
                ))
            {
                return new List<ModelBase>().AsReadOnly();
            }

            // if the target is a position and the position is an alternative well - then do not allow transportation to this
            if (target != null && target is Position)
            {
                Position tp = target as Position;

                Well tpWell = tp.Allocation as Well;
                if (tpWell != null && tpWell.IsAlternativeWell)
                {
                    // we cannot transport onto an alternative well at all
                    return new List<ModelBase>().AsReadOnly();
                }
                if (tpWell != null && tpWell.Content != null && tpWell.Content.HasAlternativeWells)
                {
                    // we cannot transport onto a well with alternative wells at all
                    return new List<ModelBase>().AsReadOnly();
                }
            }

            // find out all the target content that are available to send from
            List<ITransportSource> allValidSourceContent = null;

            List<ModelBase> validSourcesToReturn = new List<ModelBase>();

            // this is to make sure we validate from the top down, a strange behaviour indeed but if we look
            // at the content and not e.g. the sample group or the reaction definition we could exclude
            // no solutions etc. that is perfectly fine since the reaction definition has not been materilized
            // because the user has not yet really started using it, instead he/she is only defining what the
            // reaction should look like.
            // So template all
            // for normal source content
            Position targetPosition = null;

            // A SampleGroup or ReactionDefinition target is judged by its first position only; one
            // with no positions throws here, and a target of any other type leaves targetPosition
            // null and throws on the next line.
            if (target is Position)
                targetPosition = target as Position;
            else if (target is SampleGroup)
                targetPosition = (target as SampleGroup).Positions[0];
            else if (target is ReactionDefinition)
                targetPosition = (target as ReactionDefinition).Positions[0];

            if (!(targetPosition.Allocation is Well))
                return validSourcesToReturn.AsReadOnly();

            Content targetContent = (targetPosition.Allocation as Well).Content;

            // An empty target well has no functional area yet, so every candidate is filtered by
            // type alone here and this branch returns without reaching the area-based checks
            // further down.
            if (targetContent == null)
            {
                foreach (ModelBase source in allSources)
                {
                    if (source is Content
                        || source is Position
                        || source is PositionGroup
                        )
                    {
                        // These types all derive from Content, PositionGroup or Position and so
                        // passed the check above; they still cannot be placed into an empty well.
                        if (source is ReactionDefinition
                            || source is ReactionContent
                            || source is Reserved
                            || source is StorageDefinition
                            || source is StorageContent
                            )
                        {
                            // cannot do anything with these anyways
                            continue;
                        }

                        if (source is Position && (source as Position).Allocation is Well && ((source as Position).Allocation as Well).Content is ReactionContent)
                        {
                            // cannot do anything with this anyways
                            continue;
                        }

                        // cannot send to alternative wells at all
                        if (source is Position && !((source as Position).Allocation is Well))
                        {
                            continue;
                        }

                        // ContainsExactly looks at the whole selection, not only the current item,
                        // so a standard is dropped whenever samples, sample groups or positions
                        // are selected with it. The order in allSources therefore does not change
                        // the outcome.
                        if (
                            (source is StandardDefinition || source is StandardContent)
                            && (ListCompareTools.ContainsExactly(allSources, typeof(SampleGroup))
                            || ListCompareTools.ContainsExactly(allSources, typeof(Sample))
                            || ListCompareTools.ContainsExactly(allSources, typeof(Position)))
                            )
                        {
                            // cannot do sample transports together with standards at the same time - volume restriciton
                            // valid only when transporting TO REACTION
                            // Position is included due to special case where we have one position and want to dilute this
                            continue;
                        }

                        // control wizzard when standards is transported there cannot be samples, normalizations, and dilutions etc
                        if (
                            (
                            source.GetType() == typeof(SampleGroup)
                            || source.GetType() == typeof(Sample)
                            || source is Position
                            )
                            &&
                            (
                            ListCompareTools.ContainsExactly(allSources, typeof(NormalizationDefinition))
                            || ListCompareTools.ContainsExactly(allSources, typeof(NormalizationContent))
                            || ListCompareTools.ContainsExactly(allSources, typeof(DilutionDefinition))
                            || ListCompareTools.ContainsExactly(allSources, typeof(DilutionContent))
                            )
                            )
                        {
                            // cannot do sample transports together with dilutions at the same time
                            // Position is included due to special case where we have one position and want to dilute this
                            continue;
                        }


                        // normalization AN is linked to as such that the definition is not referenced
                        // correct this by linking to the definition group instead
                        if (source is NormalizationContent)
                        {
                            // The group of the content's position is added in place of the content
                            // itself. Only the first group is used, it is added at most once, and
                            // nothing is added once a DilutionBase is already in the result.
                            NormalizationContent norm = source as NormalizationContent;

                            ReadOnlyCollection<PositionGroup> gr = norm.Well.Position.PositionGroups;
                            if (gr.Count >= 1 && !validSourcesToReturn.Contains(gr[0]) && ListCompareTools.CountContains(validSourcesToReturn, typeof(DilutionBase)) == 0)
                            {
                                validSourcesToReturn.Add(gr[0]);
                            }
                        }
                        else if (source is DilutionContent)
                        {
                            // dilution DA is linked to as such that the definition is not referenced
                            // correct this by linkgin to the definition group instead
                            DilutionContent dilution = source as DilutionContent;

                            ReadOnlyCollection<PositionGroup> gr = dilution.Well.Position.PositionGroups;
                            if (gr.Count >= 1 && !validSourcesToReturn.Contains(gr[0]) && ListCompareTools.CountContains(validSourcesToReturn, typeof(DilutionBase)) == 0)
                            {
                                validSourcesToReturn.Add(gr[0]);
                            }
                        }
                        else
                        {
                            validSourcesToReturn.Add(source);
                        }
                    }
                }

                // cannot send alternative well wells at all
                foreach (ModelBase mb in validSourcesToReturn.ToList())
                {
                    if (mb is Position && !IsValidSource(mb as Position))
                    {
                        validSourcesToReturn.Remove(mb);
                    }
                }

                return validSourcesToReturn.AsReadOnly();
            }
            else if (targetContent is Mix)
            {
                // The functional area of the target is cast without a check; a Mix whose area is
                // not a MixArea throws here.
                if (((targetContent as Mix).FunctionalArea as MixArea).MixSources != null)
                {
                    allValidSourceContent = ((targetContent as Mix).FunctionalArea as MixArea).MixSources.ToList();
                    // Mixes are taken from a separate list so that allValidSourceContent can be
                    // changed while they are walked.
                    List<Mix> mixSources = allValidSourceContent.Where(source => source is Mix).Select(source => source as Mix).ToList();
                    foreach (Mix mix in mixSources)
                    {
                        // A mix may not feed into itself, into a mix that already uses the target
                        // as a component, or into anything that would close a transport cycle. For
                        // example, if mix A already draws from target B, then A is taken out of
                        // B's sources.
                        if (mix == targetContent) // circular dependency
                        {
                            allValidSourceContent.Remove(mix);
                        }
                        else
                        {
                            ReadOnlyCollection<MixComponent> components = mix.Components;
                            int count = components.Where(component => component.Source == targetContent).Count();
                            if (count > 0)
                            {
                                allValidSourceContent.Remove(mix);

                            }
                            else if (FluidTransport.CreatesCyclicTransport(mix, targetContent as ITransportTarget))
                            {
                                allValidSourceContent.Remove(mix);
                            }
                        }
                    }
                }
            }
            else if (targetContent is ReactionContent)
            {
                if (((targetContent as ReactionContent).FunctionalArea as ReactionArea).ReactionSources != null)
                {
                    // A reaction target takes both reaction sources and sample sources. When
                    // ReactionSources is null the list stays null and the method returns an empty
                    // result below.
                    allValidSourceContent = ((targetContent as ReactionContent).FunctionalArea as ReactionArea).ReactionSources.ToList();
                    allValidSourceContent.AddRange((
                        (targetContent as ReactionContent).FunctionalArea as ReactionArea).SampleSources.ToList()
                        );
                }
            }
            else if (targetContent is StorageContent)
            {
                // ToList never returns null, so this test is always true; a null SampleSources
                // throws inside ToList rather than skipping this branch.
                if ((((targetContent as StorageContent).FunctionalArea as StorageArea).SampleSources).ToList() != null)
                {
                    allValidSourceContent = ((targetContent as StorageContent).FunctionalArea as StorageArea).SampleSources.ToList();
                }
            }

            if (allValidSourceContent == null)
            {
                return validSourcesToReturn.AsReadOnly();
            }

            // top down from the sources that is validated, again understand that we are only validating content in this do loop
            // the reaction definition in control wizzard is validated as the source in the level above in control wizzard
            foreach (ModelBase source in allSources)
            {
                // From here on, candidates are kept only if their type or instance appears among
                // the sources of the target's area. The type checks use Contains, so derived types
                // are matched as well.
                if (source is StandardDefinition)
                {
                    if (ListCompareTools.Contains(allValidSourceContent, typeof(StandardDefinition)) && !IsTargetReactionAndMixDispensationEnabled(targetContent))
                    {
                        validSourcesToReturn.Add(source);
                    }
                }
                else if (source is SampleGroup)
                {
                    // A sample group is refused when the target is a sticky reaction that allows
                    // mixes without samples. It is also refused when the target is exactly a
                    // storage well and the group is a normalization or dilution definition or is
                    // already in use by that storage area.
                    if (!IsTargetReactionAndMixDispensationEnabled(targetContent) && !(targetContent.GetType() == typeof(StorageContent) && (source is NormalizationDefinition || source is DilutionDefinition || ((targetContent as StorageContent).FunctionalArea is StorageArea && ((targetContent as StorageContent).FunctionalArea as StorageArea).IsSampleGroupAlreadyInUse(source as SampleGroup)))) && ListCompareTools.Contains(allValidSourceContent, typeof(SampleGroup)))
                    {
                        validSourcesToReturn.Add(source);
                    }
                }
                else if (source is ReactionDefinition)
                {
                    if (ListCompareTools.Contains(allValidSourceContent, typeof(ReactionDefinition)))
                    {
                        validSourcesToReturn.Add(source);
                    }
                }
                else if (source is Position)
                {
                    if ((source as Position).Allocation is Well)
                    {
                        Content positionContent = ((source as Position).Allocation as Well).Content;

                        if (allValidSourceContent.Contains(positionContent as ITransportSource))
                        {
                            validSourcesToReturn.Add(source);
                        }
                        else if (positionContent == null && targetContent is ReactionContent && !IsTargetReactionAndMixDispensationEnabled(targetContent))
                        {
                            validSourcesToReturn.Add(source);
                        }
                        else if (positionContent == null && targetContent is StorageContent)
                        {
                            validSourcesToReturn.Add(source);
                        }
                    }
                }
                else if (source is Content)
                {
                    // Sticky reactions with mix dispensation take neither samples nor diluents.
                    // They take a mix only when their definition has no mix yet.
                    if (IsTargetReactionAndMixDispensationEnabled(targetContent)
                        && (source is Sample || source is Diluent)
                        )
                    {
                        continue;
                    }
                    else if (IsTargetReactionAndMixDispensationEnabled(targetContent)
                        && source is Mix && ((targetContent as ReactionContent).Definition as StorageDefinition).HasMix
                        )
                    {
                        continue;
                    }

                    if (allValidSourceContent.Contains(source as ITransportSource))
                    {
                        validSourcesToReturn.Add(source);
                    }
                    else
                    {
                        // A plain Sample or StandardContent may go into any reaction, and a plain
                        // Sample into any storage well, even when it is not among the area's
                        // listed sources.
                        if ((source.GetType() == typeof(Sample)
                            || source.GetType() == typeof(StandardContent))
                            && targetContent is ReactionContent
                            )
                        {
                            validSourcesToReturn.Add(source);
                        }
                        else if (source.GetType() == typeof(Sample)
                            && targetContent is StorageContent
                            )
                        {
                            validSourcesToReturn.Add(source);
                        }

                        // This runs even when the previous checks have already added the content,
                        // so a normalization or dilution content can be represented by its
                        // position group as well.
                        if (source.GetType() == typeof(NormalizationContent) && targetContent.GetType() != typeof(StorageContent))
                        {
                            // Normalization DC is linked to as such that the definition is not referenced
                            // correct this by linking to the definition group instead
                            NormalizationContent norm = source as NormalizationContent;

                            ReadOnlyCollection<PositionGroup> gr = norm.Well.Position.PositionGroups;
                            if (gr.Count >= 1 && !validSourcesToReturn.Contains(gr[0]) && ListCompareTools.CountContains(validSourcesToReturn, typeof(DilutionBase)) == 0)
                            {
                                validSourcesToReturn.Add(gr[0]);
                            }
                        }
                        else if (source.GetType() == typeof(DilutionContent) && targetContent.GetType() != typeof(StorageContent))
                        {
                            // dilution DA is linked to as such that the definition is not referenced
                            // correct this by linkgin to the definition group instead
                            DilutionContent dilution = source as DilutionContent;

                            ReadOnlyCollection<PositionGroup> gr = dilution.Well.Position.PositionGroups;
                            if (gr.Count >= 1 && !validSourcesToReturn.Contains(gr[0]) && ListCompareTools.CountContains(validSourcesToReturn, typeof(DilutionBase)) == 0)
                            {
                                validSourcesToReturn.Add(gr[0]);
                            }
                        }
                    }
                }
            } // end for each source that has not been validated again only top down is validated

            // This runs after all candidates are collected so that the outcome does not depend on
            // order. A standard in the result removes all samples, sample groups and
            // normalizations, because standards and samples cannot be moved together. The match is
            // by exact type.
            if (ListCompareTools.Contains(validSourcesToReturn, typeof(StandardDefinition)) || ListCompareTools.Contains(validSourcesToReturn, typeof(StandardContent)))
            {
                RemoveFromList(validSourcesToReturn, typeof(Sample));
                RemoveFromList(validSourcesToReturn, typeof(SampleGroup));
                RemoveFromList(validSourcesToReturn, typeof(NormalizationDefinition));
                RemoveFromList(validSourcesToReturn, typeof(NormalizationContent));
            }

            // A dilution in the result removes samples, sample groups and plain positions of
            // exactly those types. Position groups that were added for dilution content stay in
            // the result.
            if (ListCompareTools.Contains(validSourcesToReturn, typeof(DilutionDefinition)) || ListCompareTools.Contains(validSourcesToReturn, typeof(DilutionContent)))
            {
                RemoveFromList(validSourcesToReturn, typeof(Sample));
                RemoveFromList(validSourcesToReturn, typeof(SampleGroup));
                RemoveFromList(validSourcesToReturn, typeof(Position));
            }

            // cannot send alternative well wells at all 
            foreach (ModelBase mb in validSourcesToReturn.ToList())
            {
                if (mb is Position && !IsValidSource(mb as Position))
                {
                    validSourcesToReturn.Remove(mb);
                }
            }

            return validSourcesToReturn.AsReadOnly();
        }

        private void RemoveFromList(List<ModelBase> validSourcesToReturn, Type type)
        {
            // The list is copied so that items can be removed from the original while the copy is
            // walked.
            List<ModelBase> copy = validSourcesToReturn.ToList();
            foreach (ModelBase mb in copy)
            {
                if (mb.GetType() == type)
                {
                    validSourcesToReturn.Remove(mb);
                }
            }
        }

        /// <summary>
        /// Determines whether the target is a sticky reaction that allows mix dispensation without samples.
        /// </summary>
        /// <param name="targetContent"></param>
        /// <returns></returns>
        private bool IsTargetReactionAndMixDispensationEnabled(Content targetContent)
        {
            // This is true only for a reaction whose definition is both sticky and allows mix
            // dispensation without samples; any other content, or a null definition, gives false.
            if (targetContent is ReactionContent && ((ReactionContent)targetContent).Definition != null)
            {
                ReactionDefinition r = ((ReactionContent)targetContent).Definition;
                if (r != null && r.IsSticky && r.ShouldAllowMixDispensationWithoutSamples)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines the functional area type that the sources can be transported into.
        /// </summary>
        /// <param name="allSources"></param>
        /// <param name="targetPosition"></param>
        /// <returns></returns>
        public Type GetValidFunctionalAreaTypeForSources(IEnumerable<ModelBase> allSources, Position targetPosition)
        {
            // If target is alternative well we are not allowing manual transport from generalapplicationview
            if (targetPosition != null)
            {
                Well w = targetPosition.Allocation as Well;
                if (w != null && w.IsAlternativeWell)
                {
                    // Null means that no functional area is valid. Alternative wells, and wells
                    // whose content has alternative wells, never take a manual transport.
                    return null;
                }
                if (w != null && w.Content != null && w.Content.HasAlternativeWells)
                {
                    return null;
                }
            }

            // An existing area on the target decides the type on its own; the selected sources are
            // then ignored.
            if (targetPosition != null && targetPosition.FunctionalArea != null)
            {
                return targetPosition.FunctionalArea.GetType();
            }

            // linked collects the distinct content types in the selection. A SampleGroup counts as
            // Sample, a ReactionDefinition counts as ReactionContent, and an empty position adds
            // nothing.
            List<Type> linked = new List<Type>();

            foreach (ModelBase source in allSources)
            {
                if (source is SampleGroup && !(ListCompareTools.Contains(linked, typeof(Sample))))
                {
                    linked.Add(typeof(Sample));
                }
                else if (source is ReactionDefinition && !(ListCompareTools.Contains(linked, typeof(ReactionContent))))
                {
                    linked.Add(typeof(ReactionContent));
                }
                else if (source is Position)
                {
                    if ((source as Position).Allocation is Well)
                    {
                        Content w = ((source as Position).Allocation as Well).Content;
                        if (w != null)
                        {
                            if (!(linked.Contains(w.GetType())))
                            {
                                linked.Add(w.GetType());
                            }
                        }
                    }
                }
                else if (source is Content)
                {
                    Content c = source as Content;
                    if (!(linked.Contains(c.GetType())))
                    {
                        linked.Add(c.GetType());
                    }
                }
            }

            // Reagent together with Diluent, or either one on its own, makes a mix. For example,
            // {Reagent, Diluent} gives MixArea, while {Reagent, Sample} falls through to the
            // reaction rules.
            if (linked.Count == 2)
            {
                if (linked.Contains(typeof(Reagent)))
                {
                    if (linked.Contains(typeof(Diluent)))
                    {
                        return typeof(MixArea);
                    }
                }
            }
            else if (linked.Count == 1)
            {
                if ((linked.Contains(typeof(Reagent)) || linked.Contains(typeof(Diluent))))
                {
                    return typeof(MixArea);
                }
            }

            // Any sample, mix or standard content makes the selection a reaction, whatever else is
            // in it. So does dilution content on its own or with a mix, and so does a selection
            // with no typed content.
            if (linked.Contains(typeof(Sample))
                || linked.Contains(typeof(Mix))
                || linked.Contains(typeof(StandardContent))
                )
            {
                return typeof(ReactionArea);
            }
            else if (linked.Count == 1 && linked.Contains(typeof(DilutionContent))
                || (linked.Count == 2 && linked.Contains(typeof(DilutionContent)) && linked.Contains(typeof(Mix))))
            {
                return typeof(ReactionArea);
            }
            else if (linked.Count == 0)
            {
                return typeof(ReactionArea);
            }

            // Any other combination, for example two reagents with a normalization, has no valid
            // area type.
            return null;
        }

        #endregion

    }
}
