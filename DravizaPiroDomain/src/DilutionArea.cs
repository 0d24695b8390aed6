using System;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the dilutions of a project: every position added gets a
    /// DilutionContent, and the DilutionDefinitions group these positions.
    /// </summary>
    [Serializable]
    public class DilutionArea : ContentArea
    {
        public DilutionArea()
        {
            this.DisplayName = "Dilutions";
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            DilutionArea clone = new DilutionArea();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(DilutionContent);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            DilutionContent content = this.AddContent<DilutionContent>(positionToAdd);
            content.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Dilution"), ContentList.Count);
        }

        /// <summary>
        /// Rearranges the positions of every DilutionDefinition of the area.
        /// </summary>
        /// <returns>True, if all samples found a position.</returns>
        public bool RearrangePositions()
        {
            bool result = true;
            foreach (DilutionDefinition definition in this.PositionGroups)
            {
                if (!definition.RearrangePositions())
                {
                    result = false;
                }
            }
            return result;
        }
    }
}
