using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Direction of a fluid transport as seen from a model object (position, content, group or
    /// plate): Incoming when the object is the target, Outgoing when it is the source.
    /// </summary>
    [Serializable]
    public enum FluidTransportDirection
    {
        /// <summary>
        /// The object is neither source nor target of the transport.
        /// </summary>
        Unknown,
        /// <summary>
        /// The object is the target of the transport.
        /// </summary>
        Incoming,
        /// <summary>
        /// The object is the source of the transport.
        /// </summary>
        Outgoing,
        /// <summary>
        /// Incoming and outgoing transports.
        /// </summary>
        Both
    }
}
