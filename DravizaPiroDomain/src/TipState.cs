namespace Draviza.Piro.Domain
{
    /// <summary>
    /// State of a tip in a tip rack. Changes marks tips whose state was changed while the rack is
    /// adjusted.
    /// </summary>
    public enum TipState
    {
        Available,
        Unavailable,
        Changes
    }
}
