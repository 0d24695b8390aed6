using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the mixes of a project; every position added gets a mix.
    /// </summary>
    [Serializable]
    public class MixArea : ContentArea
    {
        public MixArea()
        {
            this.DisplayName = "Mixes";
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            MixArea clone = new MixArea();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(Mix);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            // Only an exact MixArea adds its content here; derived areas add their own.
            if (this.GetType() == typeof(MixArea))
            {
                Mix mix = this.AddContent<Mix>(positionToAdd);
                mix.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Mix"), ContentList.Count);
            }
        }

        /// <summary>
        /// Defines what can act as a source for a mix component: the reagents, the diluents and the
        /// mixes of the project, in this order. Each area is optional.
        /// </summary>
        public ReadOnlyCollection<ITransportSource> MixSources
        {
            get
            {
                List<ITransportSource> mixSources = new List<ITransportSource>();

                ReagentsArea reagentsArea = this.Project.FindFunctionalArea<ReagentsArea>();
                DiluentArea diluentArea = this.Project.FindFunctionalArea<DiluentArea>();

                if (reagentsArea != null)
                {
                    foreach (Reagent reagent in reagentsArea.ContentList)
                    {
                        mixSources.Add(reagent);
                    }
                }

                if (diluentArea != null)
                {
                    foreach (Diluent diluent in diluentArea.ContentList)
                    {
                        mixSources.Add(diluent);
                    }
                }

                foreach (Mix mix in this.ContentList)
                {
                    mixSources.Add(mix);
                }

                return mixSources.AsReadOnly();
            }
        }
    }
}
