using System;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the samples of a project; every position added gets a
    /// sample content.
    /// </summary>
    [Serializable]
    public class SampleArea : ContentArea
    {
        public SampleArea()
        {
            this.DisplayName = "Samples";
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            SampleArea clone = new SampleArea();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(Sample);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            // Only an exact SampleArea adds its content here; derived areas add their own.
            if (this.GetType() == typeof(SampleArea))
            {
                Sample content = this.AddContent<Sample>(positionToAdd);
                content.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Sample"), ContentList.Count);
            }
        }
    }
}
