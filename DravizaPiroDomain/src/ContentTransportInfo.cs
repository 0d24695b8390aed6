using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// One line of a content's composition or usage: the transport and the volume it moves for
    /// that content.
    /// </summary>
    [Serializable]
    public class ContentTransportInfo
    {
        /// <summary>
        /// Gets or sets the transport.
        /// </summary>
        public FluidTransport FluidTransport { get; set; }

        /// <summary>
        /// Gets or sets the volume moved by the transport in total.
        /// </summary>
        public int TotalTransportedVolume { get; set; }
    }
}
