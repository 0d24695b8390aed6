namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Project rules deciding whether a position may leave a functional area, and the work done
    /// when it does.
    /// </summary>
    public interface IRemoveFunctionalAreaRules
    {
        bool IsRemoveFunctionalAreaPossible(Position position, FunctionalArea functionalArea);

        void PerformRemoveFunctionalAreaLogic(Position position, FunctionalArea functionalArea);
    }
}
