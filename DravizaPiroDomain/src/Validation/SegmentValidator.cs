using System.Collections.Generic;
using Draviza.Piro.Domain.Exceptions;

namespace Draviza.Piro.Domain.Validation
{
    public class SegmentValidator : ObjectValidatorBase
    {
        private Segment _segment;

        /// <summary>
        /// Validates a SegmentClass object.
        /// </summary>
        /// <param name="objectToValidate">The segment object to be validated.</param>
        /// <returns>Returns a list of ValidationMessages concerning the Validation.</returns>
        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            if (objectToValidate == null)
            {
                throw new System.ArgumentNullException("objectToValidate");
            }

            _segment = objectToValidate as Segment;
            DomainObject = _segment;

            if (ShouldUnregisterMessages)
            {
                Project.UnregisterModelFromValidationMessages(_segment);
            }

            List<ValidationMessage> validationMessages = new List<ValidationMessage>();

            ValidationMessage message = null;

            message = ValidateId(_segment.Id);
            if (message != null)
            {
                validationMessages.Add(message);
            }

            if (validationMessages.Count > 0)
            {
                if (ShouldRegisterMessages)
                {
                    Project.RegisterValidationMessages(validationMessages, _segment);
                }
            }

            return validationMessages;
        }

        /// <summary>
        /// Checks the id for uniqueness.
        /// </summary>
        /// <param name="segmentId">The id to be checked.</param>
        /// <returns>Returns a ValidateMessage or null if everything is valid.</returns>
        private ValidationMessage ValidateId(string segmentId)
        {
            // Null and empty ids are accepted without a uniqueness check.
            if (segmentId == null)
            {
                return null;
            }

            ValidationMessage validationMessage = null;

            if (segmentId.Equals(string.Empty))
            {
                return null;
            }

            // Segments whose plate sits on no base plate are never checked for duplicates.
            BasePlate bp = _segment.FluidPlate.BasePlate;
            if (bp == null)
            {
                return null;
            }

            foreach (Arrestor ar in bp.Arrestors)
            {
                Plate plate = bp.GetPlateOnArrestor(ar);
                if (plate == null || !(plate is FluidPlate))
                {
                    continue;
                }

                // Ids are compared case-insensitively against every other segment on every fluid
                // plate of the base plate.
                foreach (Segment s in (plate as FluidPlate).Segments)
                {
                    if ((s == _segment) || (s.Id == null) || (s.Id.ToLower() != segmentId.ToLower()))
                    {
                        continue;
                    }

                    validationMessage = new ValidationMessage(Notification.DuplicateId, NotificationType.Error, _segment, "Id");
                    return validationMessage;
                }

                // A segment id equal to any fluid plate's PlateId also counts as a duplicate.
                if (plate.PlateId != null && plate.PlateId.ToLower() == segmentId.ToLower())
                {
                    validationMessage = new ValidationMessage(Notification.DuplicateId, NotificationType.Error, _segment, "Id");
                    return validationMessage;
                }
            }

            return null;
        }

        /// <summary>
        /// Validates a single property of the segment.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value to set the property on.</param>
        /// <param name="modelObject">The segment object.</param>
        /// <returns>Returns null if the property value is valid. Otherwise a validation message.</returns>
        public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
        {
            _segment = modelObject as Segment;
            propertyName = propertyName.Trim().ToLower();

            ValidationMessage message = null;
            string affectedProperty = string.Empty;

            // Only "id" is validated; other names register a null message against an empty
            // property name.
            switch (propertyName)
            {
                case "id":
                    message = ValidateId((string)value);
                    affectedProperty = "Id";
                    break;

            }

            RegisterMessage(message, affectedProperty, _segment);

            return message;
        }
    }
}
