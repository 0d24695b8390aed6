namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Project rules deciding whether a position may be added to a functional area, and the work
    /// done once it is.
    /// </summary>
    public interface IAddFunctionalAreaRules
    {
        bool IsAddFunctionalAreaPossible(Position position, FunctionalArea functionalArea);

        void PerformAddFunctionalAreaLogic(Position position, FunctionalArea functionalArea);
    }
}
