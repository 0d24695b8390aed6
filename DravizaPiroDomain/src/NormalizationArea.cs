using System;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the normalizations of a project: every position added gets a
    /// NormalizationContent, and the NormalizationDefinitions group these positions.
    /// </summary>
    [Serializable]
    public class NormalizationArea : ContentArea
    {
        public NormalizationArea()
        {
            this.DisplayName = "Normalizations";
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            NormalizationArea clone = new NormalizationArea();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(NormalizationContent);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            NormalizationContent content = this.AddContent<NormalizationContent>(positionToAdd);
            content.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Normalization"), ContentList.Count);
        }

        /// <summary>
        /// Rearranges the positions of every NormalizationDefinition of the area.
        /// </summary>
        /// <returns>True, if all samples found a position.</returns>
        public bool RearrangePositions()
        {
            bool result = true;
            foreach (NormalizationDefinition definition in this.PositionGroups)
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
