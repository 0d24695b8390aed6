using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Shape of the area drawn for a position's functional area.
    /// </summary>
    [Serializable]
    public enum FunctionalAreaShape
    {
        Rectangle,
        Ellipse
    }
}
