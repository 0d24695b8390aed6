namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Regularity of a plate. Only a Regular plate is a grid of rows and columns, for which the
    /// row and column lookups work.
    /// </summary>
    public enum RegularityType
    {
        Undefined,
        Regular,
        Asymetrical
    }
}
