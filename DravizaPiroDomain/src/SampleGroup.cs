using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A group of sample positions of the sample area. As a transport source it provides the
    /// samples of its positions in the group's order.
    /// </summary>
    [Serializable]
    public class SampleGroup : PositionGroup, ITransportSource
    {
        private bool _doChangeTipsOnDilutions = true;
        private bool _shouldReturnRemainingSampleQuantity = true;

        public SampleGroup()
        {
            ObjectId = Guid.NewGuid();
        }

        #region Properties

        /// <summary>
        /// Gets or sets whether the tip is changed between the transports of a dilution.
        /// </summary>
        public bool DoChangeTipsOnDilutions
        {
            get { return _doChangeTipsOnDilutions; }
            set { _doChangeTipsOnDilutions = value; }
        }

        /// <summary>
        /// Gets or sets whether sample left in the tip is returned to the sample well.
        /// </summary>
        public bool ShouldReturnRemainingSampleQuantity
        {
            get { return _shouldReturnRemainingSampleQuantity; }
            set { _shouldReturnRemainingSampleQuantity = value; }
        }

        #endregion

        /// <summary>
        /// Sorts the group's positions in the order of its sample area (the area's orientation and
        /// directions).
        /// </summary>
        public void PerformPositionSorting()
        {
            var comparer = new PositionComparer(ContentArea.Orientation, ContentArea.VerticalDirection, ContentArea.HorizontalDirection);
            lock (_positions)
            {
                _positions.Sort(comparer);
            }
        }

        #region ITransportSource Members

        /// <summary>
        /// Gets the contents of the group's wells in the group's order; positions without a well
        /// or without content are left out.
        /// </summary>
        public virtual ReadOnlyCollection<Content> ContentList
        {
            get
            {
                var list = new List<Content>();
                lock (_positions)
                {
                    foreach (Position position in _positions)
                    {
                        var well = position.Allocation as Well;
                        if (well != null && well.Content != null)
                        {
                            list.Add(well.Content);
                        }
                    }
                }
                return list.AsReadOnly();
            }
        }

        public string FunctionName
        {
            get { return ContentArea.DisplayName; }
        }


        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            var clone = new SampleGroup();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }

        public override void CopyTo(PositionGroup target)
        {
            base.CopyTo(target);
            var sampleGroup = target as SampleGroup;
            sampleGroup.Viscosity = Viscosity;
            sampleGroup.DoChangeTipsOnDilutions = DoChangeTipsOnDilutions;
            sampleGroup.ShouldReturnRemainingSampleQuantity = ShouldReturnRemainingSampleQuantity;
        }

        #endregion
    }
}
