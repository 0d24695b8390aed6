using System;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// One ingredient of a reaction definition: the transport of a source (sample group, mix,
    /// reagent, ...) into every reaction well of the definition.
    /// </summary>
    [Serializable]
    public class ReactionComponent : StorageComponent
    {
        public ReactionComponent()
        {
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the reaction definition the component belongs to.
        /// </summary>
        public new ReactionDefinition Definition
        {
            get { return base.Definition as ReactionDefinition; }
            set { base.Definition = value; }
        }

        public override object Clone()
        {
            var clone = new ReactionComponent();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
    }
}
