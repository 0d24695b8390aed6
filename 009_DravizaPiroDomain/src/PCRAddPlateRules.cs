using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A plate may be put on a free reference point; the positions of tip racks and waste plates
    /// join the tip area and the waste area of the project.
    /// </summary>
    public class PCRAddPlateRules : IAddPlateRules
    {
        /// <summary>
        /// Possible when no other plate stands on the arrestor; a plate that is moved may stay on
        /// its own arrestor.
        /// </summary>
        public virtual bool IsAddPlatePossible(BasePlate basePlate, Plate plate, Arrestor parentArrestor)
        {
            var plateOnArrestor = basePlate.GetPlateOnArrestor(parentArrestor);

            return plateOnArrestor == null || plateOnArrestor == plate;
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
