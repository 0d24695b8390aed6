namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Side on which the ordering of positions starts within a row: Left runs left to right,
    /// Right runs right to left.
    /// </summary>
    public enum HorizontalOrientation
    {
        Left,
        Right
    }
}
