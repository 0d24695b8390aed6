using System;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A plate may be put on a reference point that it fits; the positions of tip racks and waste
    /// plates join the tip area and the waste area of the project.
    /// </summary>
    public class PCRAddPlateRules : IAddPlateRules
    {
        /// <summary>
        /// Possible when the plate fits the holder: each of the plate's arrestors, placed relative
        /// to the plate's reference point, meets an arrestor of the same type on the base plate.
        /// Whether another plate already stands there is the caller's question (a plate replacing
        /// another one goes on an occupied holder).
        /// </summary>
        public virtual bool IsAddPlatePossible(BasePlate basePlate, Plate plate, Arrestor parentArrestor)
        {
            Arrestor plateReference = plate.Arrestors.FirstOrDefault(a => a.ArrestorType == ArrestorType.ReferencePoint);
            if (plateReference == null)
            {
                return false;
            }

            return plate.Arrestors.All(plateArrestor => basePlate.Arrestors.Any(baseArrestor =>
                baseArrestor.ArrestorType == plateArrestor.ArrestorType
                && baseArrestor.Coordinates.X == parentArrestor.Coordinates.X + plateArrestor.Coordinates.X - plateReference.Coordinates.X
                && baseArrestor.Coordinates.Y == parentArrestor.Coordinates.Y + plateArrestor.Coordinates.Y - plateReference.Coordinates.Y));
        }

        /// <summary>
        /// Counterpart of PCRRemovePlateRules.PerformRemovePlateLogic: exact TipPlate and
        /// WastePlate types put their positions into the tip or waste area, which is created when
        /// the project has none yet.
        /// </summary>
        public virtual void PerformAddPlateLogic(BasePlate basePlate, Plate plate, Arrestor parentArrestor)
        {
            var project = basePlate.Robot.Project;
            FunctionalArea functionalArea = null;

            if (plate.GetType() == typeof(TipPlate))
            {
                functionalArea = project.FindFunctionalArea<TipArea>() ?? project.CreateFunctionalArea<TipArea>();
            }
            else if (plate.GetType() == typeof(WastePlate))
            {
                functionalArea = project.FindFunctionalArea<WasteArea>() ?? project.CreateFunctionalArea<WasteArea>();
            }

            if (functionalArea == null)
                return;

            foreach (var position in plate.Positions)
            {
                functionalArea.AddPosition(position, project.AddFunctionalAreaRules);
            }
        }
    }
}
