using System;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The content of a reserved well: a well kept free for something not specified in the
    /// project.
    /// </summary>
    [Serializable]
    public class Reserved : Content
    {
        private string _name;

        public Reserved()
        {
            ObjectId = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the name; special characters are removed.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                value = Validator.RemoveSpecialCharactersFromString(value);
                _name = value;
            }
        }

        public override void CopyTo(Content target)
        {
            base.CopyTo(target);
            ((Reserved)target).Name = this.Name;
        }

        #region ICloneable Members
        public override object Clone()
        {
            var newInstance = new Reserved();
            newInstance.IsClone = true;
            CopyTo(newInstance);
            return newInstance;
        }
        #endregion
    }
}
