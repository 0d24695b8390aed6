using System;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the diluents of a project; every position added gets a
    /// diluent content.
    /// </summary>
    [Serializable]
    public class DiluentArea : ContentArea
    {
        public DiluentArea()
        {
            this.DisplayName = "Diluents";
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            DiluentArea clone = new DiluentArea();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(Diluent);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            // Only an exact DiluentArea adds its content here; derived areas add their own.
            if (this.GetType() == typeof(DiluentArea))
            {
                Diluent content = this.AddContent<Diluent>(positionToAdd);
                content.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Diluent"), ContentList.Count);
            }
        }
    }
}
