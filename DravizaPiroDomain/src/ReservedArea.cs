/*
 * Manages an area that accepts only Reserved content: adding a position to a plain ReservedArea
 * also places a new Reserved content in that position's well. Clone marks the copy as a clone
 * before CopyTo copies positions, contents and groups.
 */
using System;
using Draviza.Piro.Services;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Represents non-specified wells within a project.
    /// </summary>
    [Serializable]
    public class ReservedArea : ContentArea
    {
        public ReservedArea()
        {
            this.DisplayName = "Reserved";
            this.ObjectId = System.Guid.NewGuid();
        }

        #region IClonable Members
        public override object Clone()
        {
            ReservedArea reserved = new ReservedArea();
            reserved.IsClone = true;
            CopyTo(reserved);
            return reserved;
        }
        #endregion

        protected override bool CheckContent<T>()
        {
            return typeof(T) == typeof(Reserved);
        }

        public override void AddPosition(Position positionToAdd, IAddFunctionalAreaRules addFunctionalAreaRules)
        {
            base.AddPosition(positionToAdd, addFunctionalAreaRules);

            // The exact type check stops subclasses from receiving automatic content. The position
            // is already added, so a non-well allocation throws afterwards.
            if (this.GetType() == typeof(ReservedArea))
            {
                Reserved c = this.AddContent<Reserved>(positionToAdd);
                // Count includes the new content, so the third one is named default text plus "
                // 3".
                c.DisplayName = string.Format("{0} {1}", TextService.Instance.GetDefaultNameForToken("Reserved"), ContentList.Count);
                c.Name = c.DisplayName;
            }
        }
    }
}
