/*
 * Decides from the plate and area types whether a functional area may be added to a position;
 * adding needs no further logic.
 */
namespace Draviza.Piro.Domain
{
    public class PCRAddFunctionalAreaRules : IAddFunctionalAreaRules
    {
        public bool IsAddFunctionalAreaPossible(Position position, FunctionalArea functionalArea)
        {
            var plate = position.Plate;
            // Tip and waste plates accept no functional area.
            if (plate is TipPlate || plate is WastePlate)
            {
                return false;
            }
            if (plate is FluidPlate)
            {
                // Fluid plates take any area except tip and waste areas.
                if (functionalArea is TipArea || functionalArea is WasteArea)
                {
                    return false;
                }
            }
            return true;
        }

        public void PerformAddFunctionalAreaLogic(Position position, FunctionalArea functionalArea)
        {
        }
    }
}
