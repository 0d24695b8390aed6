using System;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the reagents of a project; every position added gets a
    /// reagent content.
    /// </summary>
    [Serializable]
    public class ReagentsArea : ContentArea
    {
        public ReagentsArea()
        {
            this.DisplayName = "Reagents";
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            ReagentsArea clone = new ReagentsArea();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(Reagent);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            // Only an exact ReagentsArea adds its content here; derived areas add their own.
            if (this.GetType() == typeof(ReagentsArea))
            {
                Reagent content = this.AddContent<Reagent>(positionToAdd);
                content.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Reagent"), ContentList.Count);
            }
        }
    }
}
