using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Draviza.Common.Utils;
using System.IO;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Base class representing all model objects
    /// </summary>
    [Serializable]
    public class ModelBase : ICloneable
    {
        #region fields

        private string _displayName = "";
        private Guid _objectId;
        protected bool _isClone;

        #endregion

        /// <summary>
        /// Name of the model object
        /// </summary>
        /// <remarks>
        /// Becareful : if you modify it or not have to raise the domain state changed manually because the UndoRedo concept does not captured
        /// these ModelBase-methods
        /// </remarks>
        /// <value></value>
        public virtual String DisplayName
        {
            get { return _displayName; }
            set
            {
                // The name is stored only after special characters are stripped, so reading it
                // back may differ from the value assigned.
                value = Validator.RemoveSpecialCharactersFromString(value);
                _displayName = value;
            }
        }

        /// <summary>
        /// Implements a generic clone method that is based on the<seealso cref="BinaryFormatter"/>s.
        /// </summary>
        /// <returns>An untyped clone of the current object</returns>
        protected T GenericClone<T>() where T : ModelBase
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // Every object reachable from this one must be [Serializable], or Serialize
                // throws. The clone is a full deep copy of the whole object graph.
                binaryFormatter.Serialize(memStream, this);
                memStream.Position = 0;
                // The "as" cast yields null if the deserialized type is not T, and the next line
                // then throws.
                T clonedObject = default(T);
                clonedObject = binaryFormatter.Deserialize(memStream) as T;

                // FunctionalArea clones are not flagged as clones, so IsClone stays as serialized
                // for them.
                if (!(clonedObject is FunctionalArea))
                {
                    clonedObject._isClone = true;
                }

                return clonedObject;
            }
        }

        #region public properties for more expressive comparision

        /// <summary>
        /// Gets a value indicating whether this instance is functional area.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is functional area; otherwise, <c>false</c>.
        /// </value>
        public bool IsFunctionalArea
        {
            get
            {
                if (this is FunctionalArea)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is position.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is position; otherwise, <c>false</c>.
        /// </value>
        public bool IsPosition
        {
            get
            {
                if (this is Position || this is Content)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets whether this instance is a plate.
        /// </summary>
        public bool IsPlate
        {
            get
            {
                var baseType = this.GetType().BaseType;

                // Only direct subclasses of Plate count. Plate itself or a grandchild type returns
                // false.
                if (baseType != typeof(Plate))
                    return false;

                return true;
            }
        }


        #endregion


        public Guid ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is a clone.
        /// </summary>
        /// <value><c>true</c> if this instance is a clone; otherwise, <c>false</c>.</value>
        public bool IsClone
        {
            get { return _isClone; }
            set { _isClone = value; }
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public virtual Object Clone()
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Creates a new instance of the current model object with a new/random Id
        /// </summary>
        /// <returns></returns>
        public virtual object CreateNew()
        {
            throw new NotImplementedException();
        }

    }
}
