/*
 * Models the liquid in one normalization well: how much it needs, how much it passes on, and how
 * much of each incoming transport ends up in it. Composition picks a working volume from the
 * outgoing demand, the owning definition's minimum usable volume and optionally the well's dead
 * volume, and CompositionHelper scales each incoming transport to that working volume.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    [Serializable]
    public class NormalizationContent : DilutionContent
    {
        public NormalizationContent()
        {
            this.ObjectId = Guid.NewGuid();
        }

        public override int TotalNecessaryVolume
        {
            get
            {
                int result;
                int singleIncomingPipettingSum = this.SumSingleIncomingVolumes;
                int totalOutgoingFluidTransportVolume = this.TotalOutgoingVolume;
                // With no outgoing transports the dead volume is not added; otherwise the larger
                // of the incoming and outgoing sums plus the dead volume is used, e.g. incoming
                // 5000, outgoing 3000 and dead volume 1000 give 6000.
                if (totalOutgoingFluidTransportVolume == 0)
                {
                    result = this.SumSingleIncomingVolumes;
                }
                else
                {
                    result = Math.Max(singleIncomingPipettingSum, totalOutgoingFluidTransportVolume);
                    result += this.Well.DeadVolume;
                }

                return result;
            }
        }

        public override int TotalOutgoingVolume
        {
            get
            {

                ReadOnlyCollection<FluidTransport> directChildren = this.FindFluidTransports(FluidTransportDirection.Outgoing);
                double fluidPercentageMultiplier = 1;
                double workVolume = 0;

                // The recursive sum starts at the direct outgoing transports with a multiplier of
                // 1; the double total is truncated, not rounded, to an int.
                this.SumVolumesRecursive(directChildren, ref workVolume, fluidPercentageMultiplier);
                return (int)workVolume;
            }
        }

        public NormalizationDefinition NormalizationDefinition
        {
            get
            {
                // Only the first group of the position is looked at; the result is null when the
                // position has no groups or when that first group is not a
                // NormalizationDefinition.
                if (this.Well.Position.PositionGroups.Count < 1)
                {
                    return null;
                }

                return this.Well.Position.PositionGroups[0] as NormalizationDefinition;
            }
        }

        public override object Clone()
        {
            NormalizationContent result = new NormalizationContent();
            // IsClone is set before CopyTo, so the clone is already flagged while its state is
            // copied.
            result.IsClone = true;

            this.CopyTo(result);

            return result;
        }


        public override void CopyTo(Content target)
        {
            base.CopyTo(target);
            // The target must be a NormalizationContent; otherwise the cast yields null and the
            // assignment throws.
            NormalizationContent targetDilution = target as NormalizationContent;
            targetDilution.UseOriginatorSample = this.UseOriginatorSample;
        }

        public override ReadOnlyCollection<ContentTransportInfo> Composition
        {
            get
            {
                NormalizationDefinition owningDefinition = this.NormalizationDefinition;
                // Without an owning definition the outgoing volume alone is the working volume;
                // with one, the definition's minimum usable volume acts as a floor.
                int workVolume = owningDefinition == null ? this.TotalOutgoingVolume : Math.Max(owningDefinition.MinimumUsableVolume, this.TotalOutgoingVolume);
                NormalizationDefinition normalizationDefinition = this.DilutionBase as NormalizationDefinition;
                if (normalizationDefinition != null && normalizationDefinition.ShouldIncludeDeadVolume)
                {
                    return this.CompositionHelper(this.Well.DeadVolume + workVolume);
                }
                return this.CompositionHelper(workVolume);
            }
        }
        internal override ReadOnlyCollection<ContentTransportInfo> CompositionHelper(int workVolume)
        {
            List<ContentTransportInfo> result = new List<ContentTransportInfo>();
            ReadOnlyCollection<FluidTransport> directChildren = this.FindFluidTransports(FluidTransportDirection.Incoming);
            int totalIncomingVolume = directChildren.Sum(transport => transport.Volume);
            double percentage = 1;
            if (workVolume != 0 && totalIncomingVolume != 0)
            {
                percentage = (double)workVolume / (double)totalIncomingVolume;
            }

            foreach (FluidTransport child in directChildren)
            {
                ContentTransportInfo info = new ContentTransportInfo();
                info.FluidTransport = child;
                // When the incoming volume exceeds the working volume, each transport keeps its
                // own volume; otherwise it is scaled up, e.g. transports of 2000 and 8000 with
                // working volume 12000 give percentage 1.2, and so 2400 and 9600.
                if (totalIncomingVolume > workVolume)
                {
                    info.TotalTransportedVolume = child.Volume;
                }
                else
                {
                    info.TotalTransportedVolume = (int)(child.Volume * percentage);
                }
                result.Add(info);
            }

            return result.AsReadOnly();
        }
    }
}
