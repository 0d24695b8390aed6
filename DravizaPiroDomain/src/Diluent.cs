/*
 * Models a diluent content that can serve as a transport source. A new instance gets a fresh
 * ObjectId. Its Id setter strips special characters, and returning the remaining quantity is
 * enabled by default. The ITransportSource members describe the diluent through its own name, its
 * functional area, and its well's plate and position. Clone builds a new diluent marked as a clone
 * and copies the base content data, the Id and the return flag onto it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A diluent in a well of the diluent area, used to fill up mixes, dilutions and
    /// normalizations.
    /// </summary>
    [Serializable]
    public class Diluent : Content, ITransportSource
    {
        private string _id;
        /// <summary>
        /// Enabled for each new diluent; CopyTo carries it over to clones.
        /// </summary>
        private bool _isReturnRemainingQuantity = true;

        public Diluent()
        {
            ObjectId = Guid.NewGuid();
        }

        public string Id
        {
            get { return _id; }
            set
            {
                // Every assigned value is cleaned first, so a read can return less than was set.
                value = Validator.RemoveSpecialCharactersFromString(value);
                _id = value;
            }
        }

        public override bool IsReturnRemainingQuantityEnabled
        {
            get { return _isReturnRemainingQuantity; }
            set { _isReturnRemainingQuantity = value; }
        }

        #region ITransportSource Members

        /// <summary>
        /// A diluent is its own single content.
        /// </summary>
        public ReadOnlyCollection<Content> ContentList
        {
            // A new one-item list is built on each read.
            get { return new List<Content> { this }.AsReadOnly(); }
        }

        public string SourceName
        {
            get { return DisplayName; }
        }

        public string FunctionName
        {
            // Reads through FunctionalArea, so the diluent must belong to an area.
            get { return FunctionalArea.DisplayName; }
        }

        public string StartDisplayCoordinate
        {
            // Plate coordinate, a dot, then position coordinate; for example plate "P1" and
            // position "A3" give "P1.A3". Needs the diluent to sit in a well on a plate.
            get { return Well.Position.Plate.DisplayCoordinate + "." + Well.Position.DisplayCoordinate; }
        }

        /// <summary>
        /// A diluent as transport source offers no default volume.
        /// </summary>
        public int DefaultVolume
        {
            get { return 0; }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            var clone = new Diluent();
            clone.IsClone = true;
            // CopyTo fills both the base content fields and the diluent fields.
            CopyTo(clone);
            return clone;
        }

        public override void CopyTo(Content target)
        {
            base.CopyTo(target);
            var diluent = target as Diluent;
            // The Id goes through the setter again and is cleaned once more.
            diluent.Id = Id;
            diluent.IsReturnRemainingQuantityEnabled = IsReturnRemainingQuantityEnabled;
        }

        #endregion
    }
}
