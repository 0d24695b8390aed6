namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Direction in which a neighbouring position is searched; Up means a smaller Y, Down a
    /// larger Y.
    /// </summary>
    public enum Orientation
    {
        Left,
        Right,
        Up,
        Down
    }
}
