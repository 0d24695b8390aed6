namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Project rules deciding whether a plate may be removed from the base plate, and the work
    /// done when it is.
    /// </summary>
    public interface IRemovePlateRules
    {
        bool IsRemovePlatePossible(BasePlate basePlate, Plate plate);

        void PerformRemovePlateLogic(BasePlate basePlate, Plate plate);
    }
}
