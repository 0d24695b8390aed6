namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Category of a plate, used to group plates in the plate repository and the menus.
    /// </summary>
    public enum PlateCategory
    {
        Well,
        Deepwell,
        Microarray,
        TipRacks,
        StandardPlates,
        SpecialPlates
    }
}
