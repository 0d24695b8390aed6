using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;
using System.Xml.Serialization;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Common.Texts;


namespace Draviza.Piro.Domain.FunctionalAreas
{
    /// <summary>
    /// Represents a content of an ontology position. Each ontology position only contains one content.
    /// </summary>
    public class StorageContent :Content
    {
        /// <summary>
        /// The content associated with this reaction content.
        /// </summary>
        private Content _sampleContent = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageContent"/> class.
        /// </summary>
        public StorageContent()
        {
            // Each instance starts with a new ObjectId; CopyTo overwrites the copy's id with the
            // source's.
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the content that is associated with this reaction content.
        /// This is only for reaction contents that are in the sample area.
        /// </summary>
        public Content SampleContent
        {
            get { return _sampleContent; }
            set { _sampleContent = value; }
        }

        /// <summary>
        /// Gets the id of the Sample.
        /// </summary>
        public string SampleID
        {
            get
            {
                // "-" stands for no sample id, both when there is no sample content and when that
                // content is not a Sample.
                if (SampleContent != null)
                {
                    Sample sample = SampleContent as Sample;
                    if (sample != null) return sample.Id;
                    return "-";
                }
                return "-";
            }
        }

        /// <summary>
        /// Gets the name of the content.
        /// </summary>
        public string SampleName
        {
            get
            {
                if (SampleContent != null)
                {
                    if (SampleContent is Sample)
                    {
                        return ((Sample)SampleContent).DisplayName;
                    }
                    return SampleContent.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// See base documentation.
        /// </summary>
        public override int SumSingleIncomingVolumes
        {
            // Without an associated sample content the incoming volume counts as 0.
            get { return (SampleContent == null) ? 0 : base.SumSingleIncomingVolumes; }
        }

        /// <summary>
        /// Gets the definition for this reaction content.
        /// </summary>
        public StorageDefinition Definition
        {
            get
            {
                ContentArea through_FunctionalArea = FunctionalArea as ContentArea;
                StorageDefinition def = null;
                // Null unless the functional area is a ContentArea and Well is set. The first
                // position group containing the well's position wins; null if none does.
                if (through_FunctionalArea == null || Well == null) return null;
                foreach (StorageDefinition reactionDef in through_FunctionalArea.PositionGroups)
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
        /// Provides a description of sample and definition.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Becomes "<definition> - <sample name>" once a definition is found; the stored
                // name is used only as a fallback.
                if (Definition != null)
                    return Definition.DisplayName + " - " + SampleName;
                return base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
            }
        }

        /// <summary>
        /// See base documentation.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            StorageContent content = new StorageContent(); 
            content.IsClone = true;
            CopyTo(content);
            return content;
        }

        /// <summary>
        /// See base documentation.
        /// </summary>
        /// <param name="targetContent"></param>
        public override void CopyTo(Content targetContent)
        {
            base.CopyTo(targetContent);

            ((StorageContent)targetContent).SampleContent = SampleContent;
            // Copies the composed display name, not the stored one, and keeps the same ObjectId,
            // so the clone is indistinguishable by id.
            targetContent.DisplayName = DisplayName;
            targetContent.ObjectId = ObjectId;
        }
    }
}
