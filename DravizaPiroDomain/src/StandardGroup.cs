using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A free grouping of standards (of one or more standard definitions) that is used as a
    /// transport source like a standard definition; it creates nothing itself.
    /// </summary>
    [Serializable]
    public class StandardGroup : StandardDefinition
    {
        public StandardGroup()
        {
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// The standards of a group are made by their own standard definitions.
        /// </summary>
        public override void ReacalculateContent()
        {
        }

        public override void RegisterStandardCreationTransports()
        {
        }

        public override void UnregisterStandardCreationTransports()
        {
        }

        public override object Clone()
        {
            var clone = new StandardGroup();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
    }
}
