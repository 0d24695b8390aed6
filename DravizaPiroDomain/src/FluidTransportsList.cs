using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Stands for the list of all fluid transports of the project when it is selected, e.g. as the
    /// transports node of the navigation tree; the deck then shows every transport.
    /// </summary>
    [Serializable]
    public class FluidTransportsList : ModelBase
    {
    }
}
