namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Kind of an arrestor. Arrestors come in pairs: a reference point, on which a plate is put,
    /// followed by its snap point.
    /// </summary>
    public enum ArrestorType
    {
        ReferencePoint,
        SnapPoint
    }
}
