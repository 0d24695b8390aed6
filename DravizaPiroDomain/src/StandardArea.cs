using System;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The functional area holding the standards of a project: every position added gets a
    /// <see cref="StandardContent"/>; standard definitions and standard groups group them.
    /// </summary>
    [Serializable]
    public class StandardArea : ContentArea
    {
        public StandardArea()
        {
            this.DisplayName = "Standards";
            this.ObjectId = Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            StandardArea clone = new StandardArea();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(StandardContent);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            StandardContent content = this.AddContent<StandardContent>(positionToAdd);
            content.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Standard"), ContentList.Count);
        }

        /// <summary>
        /// Gets the standard groups among the position groups of the area.
        /// </summary>
        public ReadOnlyCollection<StandardGroup> StandardGroups
        {
            get { return PositionGroups.OfType<StandardGroup>().ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Removes the group and its validation messages.
        /// </summary>
        public override void RemovePositionGroup(PositionGroup groupToRemove)
        {
            base.RemovePositionGroup(groupToRemove);
            if (!groupToRemove.IsClone && Project != null)
            {
                Project.UnregisterModelFromValidationMessages(groupToRemove, false);
            }
        }
    }
}
