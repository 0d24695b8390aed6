namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Whether positions are ordered row by row (Horizontal) or column by column (Vertical).
    /// </summary>
    public enum AreaOrientation
    {
        Horizontal,
        Vertical
    }
}
