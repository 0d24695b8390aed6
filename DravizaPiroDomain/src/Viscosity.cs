using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Viscosity of a fluid; the robot adapts aspiration, dispension, mixing and tip cleaning to it.
    /// Stored by name in project files.
    /// </summary>
    [Serializable]
    public enum Viscosity
    {
        Normal,
        Viscous
    }
}
