namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Whether a plate is used column by column (Vertical) or row by row (Horizontal).
    /// </summary>
    public enum UsageOrientation
    {
        Horizontal,
        Vertical
    }
}
