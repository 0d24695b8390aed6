using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// How the volume of a mix is determined: calculated from its components and its usage, or
    /// given by the user as total volume.
    /// </summary>
    [Serializable]
    public enum MixVolumeDetection
    {
        Calculated,
        Predefined
    }
}
