using System;
using System.Linq;
using Draviza.Piro.Domain;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Draviza.Common.Utils;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Common.Texts;
using Draviza.Piro.Domain.Validation;


namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Represents a content of an ontology position. Each ontology position only contains one content.
    /// </summary>
    [Serializable]
    public class ReactionContent : StorageContent
    {
        /// <summary>
        /// Determining whether the bottle is physically on the plate or removed manually.
        /// </summary>
        public bool IsPhysicallyOnPlate { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReactionContent"/> class.
        /// </summary>
        public ReactionContent()
        {
            IsPhysicallyOnPlate = true;
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets the contents that this reaction content is made of, in volumetric proportion.
        /// </summary>
        public override ReadOnlyCollection<ContentTransportInfo> Composition
        {
            get
            {
                return base.Composition;
            }
        }

        /// <summary>
        /// Gets the concentration of this reaction content which is determined by the volume of what was transported and the concentration of the sample content.
        /// </summary>
        public double Concentration
        {
            get
            {
                if (SampleContent == null) return 0;
                if (Definition == null) return 0;
                // Expects an outgoing transport from the sample content to this definition.
                ReadOnlyCollection<FluidTransport> fluidTransports = FunctionalArea.Project.FindFluidTransportsForContent(SampleContent, FluidTransportDirection.Outgoing);
                var thisTransport = fluidTransports.Where((ft) =>  ft.Target == Definition).FirstOrDefault();
                if (thisTransport == null) return 0;
                double volumeUsed = thisTransport.Volume;
                double volumeLeft = Definition.Volume - volumeUsed;
                // When the transport fills the whole definition volume, the sample concentration
                // is returned undiluted.
                if (volumeLeft == 0)
                {
                    if (SampleContent is Sample)
                        return ((SampleContent as Sample).Concentration);
                    return 0.0;
                }
                // Scales by the transported share. Example: 50 of 200 at 10 gives 2.5.
                double proportion = volumeUsed / Definition.Volume;
                if (SampleContent is Sample)
                    return proportion * (SampleContent as Sample).Concentration;
                return 0.0;
            }

        }

        /// <summary>
        /// Gets the definition for this reaction content.
        /// </summary>
        public new ReactionDefinition Definition
        {
            get
            {
                ReactionArea through_FunctionalArea = FunctionalArea as ReactionArea;
                if (through_FunctionalArea == null || Well == null) return null;
                ReactionDefinition def = null;
                foreach (ReactionDefinition reactionDef in through_FunctionalArea.PositionGroups)
                {
                    if (reactionDef.Positions.Contains(Well.Position))
                    {
                        def = reactionDef;
                        break;
                    }
                }
                return def;
            }
        }

        /// <summary>
        /// See base documentation.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            ReactionContent content = new ReactionContent();
            content.IsClone = true;
            CopyTo(content);
            return content;
        }
    }
}
