using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// How the number of reactions of a mix is determined: calculated from its outgoing
    /// transports, or given by the user.
    /// </summary>
    [Serializable]
    public enum MixReactionCountDetection
    {
        Calculated,
        Predefined
    }
}
