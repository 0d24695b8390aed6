/*
 * Validates standard definitions: the name must be non-empty and unique among the standards in the
 * project's standard area, each well's volume is checked, and the id must be unique among
 * standards and samples. Validate runs the whole set of checks and ValidateProperty checks a
 * single property (name, minimum amount, mixing count or id). Both entry points store the object
 * in _standard first, and ValidateId reads that field, so it must be set before the id check runs.
 * Messages are registered with the project only when the base class flags ask for it.
 */
using System.Collections.Generic;
using Draviza.Common.Utils;
using Draviza.Piro.Domain.Exceptions;
using System;
using Draviza.Common;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Checks a StandardDefinition object
    /// </summary>
    public class StandardValidator : ObjectValidatorBase
    {
        /// <summary>
        /// This field is shared between calls, and each public entry point overwrites it with the
        /// object being checked.
        /// </summary>
        private StandardDefinition _standard;

        /// <summary>
        /// Validates a StandardDefinition object
        /// </summary>
        /// <param name="objectToValidate">The StandardDefinition to validate</param>
        /// <returns>Returns a list of validation messages about the objectToValidate</returns>
        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            _standard = objectToValidate as StandardDefinition;

            if (ShouldUnregisterMessages)
            {
                // Clears this standard's earlier messages before checking, so each run starts
                // without them.
                Project.UnregisterModelFromValidationMessages(_standard);
            }

            List<ValidationMessage> validationMessages = new List<ValidationMessage>();

            ValidationMessage message = null;

            message = ValidateName(_standard.DisplayName, objectToValidate);
            if (message != null)
            {
                validationMessages.Add(message);
            }

            foreach (var position in _standard.Positions)
            {
                // Every position is checked, and an allocation that is not a Well is passed on as
                // null.
                message = ValidateVolumeOfWellAndCreatedVolume(position.Allocation as Well);

                if (message != null)
                {
                    validationMessages.Add(message);
                }
            }

            message = ValidateId(_standard.Id);
            if (message != null)
            {
                validationMessages.Add(message);
            }

            // A standard that passes every check yields null rather than an empty list, so callers
            // must test for null.
            if (validationMessages.Count == 0)
            {
                return null;
            }

            if (ShouldRegisterMessages)
            {
                Project.RegisterValidationMessages(validationMessages, _standard);
            }

            return validationMessages;
        }

        /// <summary>
        /// Validates on specific property of standard definition
        /// </summary>
        /// <param name="propertyName">Property that will be validated</param>
        /// <param name="value">Values that should be assigned to the property</param>
        /// <param name="modelObject">StandardDefinition</param>
        /// <returns>Returns validation messages of property</returns>
        public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
        {
            _standard = modelObject as StandardDefinition;
            propertyName = propertyName.Trim().ToLower();

            ValidationMessage message = null;
            string affectedProperty;

            switch (propertyName)
            {
                case "displayname":
                    message = ValidateName((string)value, modelObject);
                    affectedProperty = "DisplayName";
                    // The base display-name check runs only when the uniqueness check found
                    // nothing, so at most one message is returned.
                    if (message == null)
                    {
                        message = ValidateDisplayNameBase(value, modelObject);
                    }
                    break;
                case "minimumamounttocreate":
                    // The value must first pass as an integer from 0 to int.MaxValue, and only
                    // then is it compared with the project maximum; a value above
                    // Project.MaxVolumeInput passes the range check and still gets
                    // MaxInputVolumeExceeded.
                    bool minimumAmountToCreate = ValidateIntegerField(value, 0, int.MaxValue);
                    affectedProperty = "MinimumAmountToCreate";

                    if (!minimumAmountToCreate)
                    {
                        message = new ValidationMessage(
                            Notification.Standard_InvalidMinimumAmountToCreate, NotificationType.Error,
                            _standard, "MinimumAmountToCreate");
                    }
                    else
                    {
                        int amount = Convert.ToInt32(value);
                        if (amount > Project.MaxVolumeInput)
                        {
                            message = new ValidationMessage(
                                Notification.MaxInputVolumeExceeded, NotificationType.Error, _standard,
                                "MinimumAmountToCreate");
                        }
                    }

                    break;
                case "countmixing":
                    bool countMixing = ValidateIntegerField(value, 0, int.MaxValue);
                    affectedProperty = "CountMixing";
                    if (!countMixing)
                    {
                        message = new ValidationMessage(
                            Notification.Standard_InvalidCountMixing, NotificationType.Error,
                            _standard, "CountMixing");
                    }
                    else
                    {
                        // This is the same two-step check as for the minimum amount, here against
                        // Project.MaxMixCount.
                        if (Convert.ToInt32(value) > Project.MaxMixCount)
                        {
                            message = new ValidationMessage(
                                Notification.MaxMixCountExceeded, NotificationType.Error, _standard,
                                "CountMixing");
                        }
                    }

                    break;
                case "id":
                    message = ValidateId(value);
                    affectedProperty = "Id";
                    break;
                // Property names are trimmed and lower-cased above, so " DisplayName " matches,
                // while any name outside these four throws.
                default:
                    throw new System.ArgumentException("The handed over propertyName does not exist.");
            }

            // Registration is left to RegisterMessage, which also receives a null message when the
            // value is valid.
            RegisterMessage(message, affectedProperty, _standard);

            return message;
        }

        /// <summary>
        /// Returns whether the standards name is unique amongst standards and samples.
        /// </summary>
        /// <returns>Returns null if unique. Otherwise returns validation message.</returns>
        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            // Names made only of whitespace count as missing.
            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.Standard_NoName, NotificationType.Error, modelToValidate, "DisplayName");
            }
            // Only standards in the project's standard area are compared; without such an area any
            // non-blank name passes.
            StandardArea standardArea = Project.FindFunctionalArea<StandardArea>();
            if (standardArea != null)
            {
                foreach (var positionGroup in standardArea.PositionGroups)
                {
                    StandardDefinition standard = positionGroup as StandardDefinition;
                    // A null model is compared against every standard; otherwise the standard with
                    // the same ObjectId is skipped, so a standard never clashes with itself.
                    if (modelToValidate == null || standard.ObjectId != modelToValidate.ObjectId)
                    {
                        // The comparison is case-insensitive, so "Std A" and "std a" clash.
                        if (standard.DisplayName.ToLower() == (name.ToLower()))
                        {
                            return new ValidationMessage(Notification.NameNotUnique, NotificationType.Error, modelToValidate, "DisplayName");
                        }
                    }
                }
            }

            return null;
        }

        // Returns null if the id is unique amongst standards and samples.
        private ValidationMessage ValidateId(object idObj)
        {
            // A missing id yields only an Info message, whereas a duplicate id yields an Error.
            if (idObj == null || (idObj as string).Trim() == "")
            {
                return new ValidationMessage(Notification.NoId, NotificationType.Info, _standard, "Id");
            }

            string id = idObj.ToString().ToLower();

            // Check id in areas of standards and samples.

            // Check standards in standard area.
            StandardArea standardArea = Project.FindFunctionalArea<StandardArea>();
            // Without a standard area the method returns at once, so sample ids are not checked
            // either.
            if (standardArea == null)
            {
                return null;
            }

            foreach (StandardDefinition standard in standardArea.PositionGroups)
            {
                // Standard groups, this standard itself (matched by ObjectId) and standards with a
                // blank id are skipped.
                if (standard is StandardGroup || standard.ObjectId == _standard.ObjectId || (standard.Id != null && standard.Id.Trim() == ""))
                {
                    continue;
                }

                // The comparison is case-insensitive, so "S1" and "s1" count as duplicates.
                if (standard.Id != null && standard.Id.ToLower() == id)
                {
                    return new ValidationMessage(Notification.IdNotUnique, NotificationType.Error, _standard, "Id");
                }
            }

            // Check samples in sample area.
            SampleArea sampleArea = Project.FindFunctionalArea<SampleArea>();
            // Likewise, without a sample area there can be no conflict with a sample.
            if (sampleArea == null)
            {
                return null;
            }

            // Sample ids share the standards' id space, so a standard with id "s1" clashes with a
            // sample whose id is "S1".
            foreach (Sample sample in sampleArea.ContentList)
            {
                if (sample.Id != null && sample.Id.ToLower() == id)
                {
                    return new ValidationMessage(Notification.IdNotUnique, NotificationType.Error, _standard, "Id");
                }
            }

            return null;
        }
    }
}
