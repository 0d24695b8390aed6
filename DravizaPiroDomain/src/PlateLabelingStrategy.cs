namespace Draviza.Piro.Domain
{
    /// <summary>
    /// How the positions of a plate are labelled: not at all, by row and column labels of the
    /// whole plate (<see cref="PlateLabelingInfo"/>), or by a label per position
    /// (<see cref="PositionLabelingInfo"/>).
    /// </summary>
    public enum PlateLabelingStrategy
    {
        None,
        PlateLabeling,
        PositionLabeling
    }
}
