namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Where the row and column labels of a plate are drawn: at the configured offsets from the
    /// first position (Absolute) or centred between the first position and the plate border
    /// (Relative).
    /// </summary>
    public enum PlateLabelingPosition
    {
        Relative,
        Absolute
    }
}
