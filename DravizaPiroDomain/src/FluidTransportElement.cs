using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A single transfer of a fluid transport: a volume from one source content into one target
    /// content.
    /// </summary>
    [Serializable]
    public class FluidTransportElement
    {
        private readonly Content _sourceContent;
        private readonly Content _targetContent;
        private readonly int _volume;

        public FluidTransportElement(Content sourceContent, Content targetContent, int volume)
        {
            _sourceContent = sourceContent;
            _targetContent = targetContent;
            _volume = volume;
        }

        /// <summary>
        /// Gets the content the fluid is taken from.
        /// </summary>
        public Content SourceContent
        {
            get { return _sourceContent; }
        }

        /// <summary>
        /// Gets the content the fluid is put into.
        /// </summary>
        public Content TargetContent
        {
            get { return _targetContent; }
        }

        /// <summary>
        /// Gets the transferred volume.
        /// </summary>
        public int Volume
        {
            get { return _volume; }
        }
    }
}
