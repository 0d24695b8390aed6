namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Side on which the ordering of positions starts within a column: Top runs top to bottom
    /// (ascending Y), Bottom runs bottom to top (descending Y).
    /// </summary>
    public enum VerticalOrientation
    {
        Top,
        Bottom
    }
}
