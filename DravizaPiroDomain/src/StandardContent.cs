using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// One standard of a standard series. Its concentration follows from the previous standard of
    /// its <see cref="StandardDefinition"/> divided by <see cref="DilutionRatio"/>.
    /// </summary>
    [Serializable]
    public class StandardContent : Sample, ITransportTarget
    {
        private double _dilutionRatio = 1;

        public StandardContent()
        {
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the factor this standard is diluted by from the previous standard of the
        /// series (1: same concentration).
        /// </summary>
        public double DilutionRatio
        {
            get { return _dilutionRatio; }
            set { _dilutionRatio = value; }
        }

        /// <summary>
        /// Gets the standard definition (not a standard group) the position of this standard
        /// belongs to, or null.
        /// </summary>
        public StandardDefinition StandardDefinition
        {
            get
            {
                if (Well == null || Well.Position == null)
                {
                    return null;
                }
                return Well.Position.PositionGroups
                    .Where(group => group is StandardDefinition && !(group is StandardGroup))
                    .Cast<StandardDefinition>()
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the standard groups the position of this standard belongs to.
        /// </summary>
        public ReadOnlyCollection<StandardGroup> StandardGroups
        {
            get
            {
                if (Well == null || Well.Position == null)
                {
                    return new ReadOnlyCollection<StandardGroup>(new StandardGroup[0]);
                }
                return Well.Position.PositionGroups.OfType<StandardGroup>().ToList().AsReadOnly();
            }
        }

        #region ITransportTarget Members

        public string TargetName
        {
            get { return DisplayName; }
        }

        #endregion

        public override void CopyTo(Content target)
        {
            base.CopyTo(target);
            ((StandardContent)target).DilutionRatio = DilutionRatio;
        }

        /// <summary>
        /// Copies only the standard's own values (name, concentration, id, dilution ratio) to the
        /// target, leaving its well, area and alternative wells as they are.
        /// </summary>
        public void CopyLocal(Content target)
        {
            var standard = (StandardContent)target;
            standard.DisplayName = DisplayName;
            standard.Concentration = Concentration;
            standard.Id = Id;
            standard.DilutionRatio = DilutionRatio;
        }

        public override object Clone()
        {
            var clone = new StandardContent();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }
    }
}
