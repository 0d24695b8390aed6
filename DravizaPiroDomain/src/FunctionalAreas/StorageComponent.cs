using System;

namespace Draviza.Piro.Domain.FunctionalAreas
{
    /// <summary>
    /// One ingredient of a storage definition: the transport of a source into every storage well of
    /// the definition. The component whose source is a sample source is the definition's sample
    /// component.
    /// </summary>
    [Serializable]
    public class StorageComponent : FluidTransport
    {
        private StorageDefinition _definition;
        private bool _isSample;

        public StorageComponent()
        {
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the definition the component belongs to; null while it belongs to none.
        /// </summary>
        public StorageDefinition Definition
        {
            get { return _definition; }
            set { _definition = value; }
        }

        /// <summary>
        /// Gets or sets whether the component transports the definition's sample.
        /// </summary>
        public bool IsSample
        {
            get { return _isSample; }
            set { _isSample = value; }
        }

        public override void CopyTo(FluidTransport target)
        {
            base.CopyTo(target);
            var component = target as StorageComponent;
            component.Definition = Definition;
            component.IsSample = IsSample;
        }

        public override object Clone()
        {
            var clone = new StorageComponent();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
    }
}
