namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Project rules deciding whether a plate may be put on an arrestor of the base plate, and the
    /// work done once it is.
    /// </summary>
    public interface IAddPlateRules
    {
        bool IsAddPlatePossible(BasePlate basePlate, Plate plate, Arrestor parentArrestor);

        void PerformAddPlateLogic(BasePlate basePlate, Plate plate, Arrestor parentArrestor);
    }
}
