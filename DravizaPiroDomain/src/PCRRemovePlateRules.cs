/*
 * Decides whether a plate may be taken off a base plate and, for tip and waste plates, detaches
 * their positions from the project's matching functional area. IsRemovePlatePossible lets tip and
 * waste plates go without further checks. It blocks any other plate that is not on the base plate,
 * has a position claimed by a functional area, or holds an alternative well.
 * PerformRemovePlateLogic does the area cleanup and removes the area from the project once it has
 * no positions left.
 */
using System;
using System.Linq;

namespace Draviza.Piro.Domain
{
    public class PCRRemovePlateRules : IRemovePlateRules
    {
        /// <summary>
        /// Returns whether a plate may be removed from a BasePlate or whether it may not.
        /// </summary>
        /// <param name="basePlate">The BasePlate the plate that shall be removed is currently located on.</param>
        /// <param name="plate">The plate to be removed.</param>
        public virtual bool IsRemovePlatePossible(BasePlate basePlate, Plate plate)
        {
            // Tip and waste plates return before the membership and area checks, so they are
            // removable even while their positions belong to a functional area.
            if (IsTipPlateOrWastePlate(basePlate, plate))
            {
                return true;
            }
            else if (IsPositionAssignedToFunctionalArea(basePlate, plate) || (basePlate.Plates.Contains(plate) == false))
            {
                return false;
            }
            else
            {
                // A single alternative well anywhere on the plate is enough to block removal;
                // FirstOrDefault stops at the first match.
                var firstAlternativeWellPosition = from p in plate.Positions
                                                   where p.Allocation is Well && (p.Allocation as Well).IsAlternativeWell
                                                   select p.Allocation as Well;
                var alternativeWell = firstAlternativeWellPosition.FirstOrDefault();
                if (alternativeWell != null)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void PerformRemovePlateLogic(BasePlate basePlate, Plate plate)
        {
            FunctionalArea functionalArea = null;
            // These are exact type matches, unlike the is-checks in IsTipPlateOrWastePlate, so a
            // subclass of TipPlate or WastePlate passes the removal check but gets no area cleanup
            // here.
            if (plate.GetType() == typeof(TipPlate))
            {
                functionalArea = basePlate.Robot.Project.FindFunctionalArea<TipArea>();
            }
            else if (plate.GetType() == typeof(WastePlate))
            {
                functionalArea = basePlate.Robot.Project.FindFunctionalArea<WasteArea>();
            }

            if (functionalArea != null)
            {
                foreach (var position in plate.Positions)
                {
                    functionalArea.RemovePosition(position);
                }

                // If TipArea is empty, remove it from project (there might be no TipPlates anymore)
                if (functionalArea.Positions.Count < 1)
                {
                    basePlate.Robot.Project.RemoveFunctionalArea(functionalArea);
                }
            }
        }

        private bool IsTipPlateOrWastePlate(BasePlate basePlate, Plate plate)
        {
            if (plate is TipPlate == false && plate is WastePlate == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks every position of the plate against every functional area of the project and
        /// returns true at the first position found in any area.
        /// </summary>
        private bool IsPositionAssignedToFunctionalArea(BasePlate basePlate, Plate plate)
        {
            var functionalAreaCollection = basePlate.Robot.Project.FunctionalAreas;
            foreach (var position in plate.Positions)
            {
                foreach (var functionalArea in functionalAreaCollection)
                {
                    if (functionalArea.Positions.Contains(position))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
