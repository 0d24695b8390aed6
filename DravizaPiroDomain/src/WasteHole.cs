using System;
using System.Collections.Generic;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The hole into which used tips are ejected.
    /// </summary>
    [Serializable]
    public class WasteHole : Plate
    {
        /// <summary>
        /// Creates a new instance of the waste hole with the given boundaries.
        /// </summary>
        internal WasteHole(IEnumerable<Coordinates> boundaries)
            : base(boundaries)
        {
        }
    }
}
