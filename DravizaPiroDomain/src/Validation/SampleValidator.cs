/*
 * Validates a Sample's display name, id and concentration, either all at once through Validate or
 * one property at a time through ValidateProperty. Both entry points first store the sample in
 * _sample, and the id and concentration checks attach their messages to that field, so they rely
 * on it being set beforehand. Validate collects every non-null message and registers them with the
 * project only when at least one exists. ValidateProperty passes its single result to
 * RegisterMessage under the canonical property name. Name uniqueness is checked against the
 * samples in the project's SampleArea, while id uniqueness is decided by Project.IsUniqueId.
 */
using System;
using System.Collections.Generic;
using Draviza.Common;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain.Validation
{
    public class SampleValidator : ObjectValidatorBase
    {
        /// <summary>
        /// Overwritten by each entry point, so the validator works on one sample at a time.
        /// </summary>
        private Sample _sample = null;

        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            // objectToValidate must be a Sample; any other type becomes null here, and the
            // DisplayName access below then throws.
            _sample = objectToValidate as Sample;

            if (ShouldUnregisterMessages)
            {
                // Drops earlier messages for this sample before new ones are gathered.
                Project.UnregisterModelFromValidationMessages(_sample, false);
            }

            var valMessages = new List<ValidationMessage>();
            ValidationMessage val;

            //Name
            val = ValidateName(_sample.DisplayName, objectToValidate);
            if (val != null)
            {
                valMessages.Add(val);
            }

            //Id
            val = ValidateId(_sample.Id, objectToValidate);
            if (val != null)
            {
                valMessages.Add(val);
            }


            //Concentration
            val = ValidateConcentration(_sample.Concentration);
            if (val != null)
            {
                valMessages.Add(val);
            }

            // A sample with no findings yields null rather than an empty list, and nothing is
            // registered.
            if (valMessages.Count == 0) return null;

            if (ShouldRegisterMessages)
            {
                Project.RegisterValidationMessages(valMessages, _sample);
            }

            return valMessages;
        }

        public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
        {
            _sample = modelObject as Sample;
            // Matching ignores case and surrounding spaces, so " DisplayName " selects the name
            // case.
            propertyName = propertyName.Trim().ToLower();

            ValidationMessage val = null;
            string propName = "";

            switch (propertyName)
            {
                case "displayname":
                    val = ValidateName((string)value, modelObject);
                    propName = "DisplayName";
                    if (val == null)
                    {
                        // The base display-name check runs only when the sample-specific name
                        // check finds nothing.
                        val = ValidateDisplayNameBase(value, modelObject);
                    }
                    break;
                case "id":
                    val = ValidateId(value, modelObject);
                    propName = "Id";
                    break;
                case "concentration":
                    val = ValidateConcentration(value);
                    propName = "Concentration";
                    break;
                default:
                    // Any property name other than the three handled ones is rejected.
                    throw new ArgumentException("The handed over propertyName does not exist.");
            }

            RegisterMessage(val, propName, _sample);

            return val;
        }

        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            // An empty name together with an empty id is an error; an empty name alone is only a
            // warning, via the next check.
            if (modelToValidate is Sample && string.IsNullOrEmpty(name) == true && string.IsNullOrEmpty((modelToValidate as Sample).Id) == true)
            {
                return new ValidationMessage(Notification.NameAndIdMustNotBeEmpty, NotificationType.Error, modelToValidate, "DisplayName");
            }

            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.Sample_EmptyName, NotificationType.Warning, modelToValidate, "DisplayName");
            }

            //Check
            SampleArea sampleArea = Project.FindFunctionalArea<SampleArea>();
            if (sampleArea != null)
            {
                foreach (Sample sample in sampleArea.ContentList)
                {
                    // Skips the model itself, matched by ObjectId, and skips every sample when the
                    // model's current name is blank.
                    if (modelToValidate != null && (sample.ObjectId == modelToValidate.ObjectId || modelToValidate.DisplayName.Trim() == "")) continue;

                    // For models that are not Samples, any name match ignoring case counts as a
                    // duplicate.
                    if (sample.DisplayName.ToLower() == name.ToLower() && !(modelToValidate is Sample))
                    {
                        return new ValidationMessage(Notification.NameNotUnique, NotificationType.Error, modelToValidate, "DisplayName");        
                    }

                    // Two samples that both lack an id are never compared by name.
                    if (modelToValidate is Sample && string.IsNullOrEmpty(sample.Id) && string.IsNullOrEmpty((modelToValidate as Sample).Id)) continue;

                    // For samples, a clash needs the same name ignoring case and the same id: "a"
                    // with id 1 clashes with "A" with id 1, but not with "A" with id 2.
                    if (sample.DisplayName.ToLower() == name.ToLower() && modelToValidate is Sample && sample.Id == (modelToValidate as Sample).Id)
                    {
                        return new ValidationMessage(Notification.NameNotUnique, NotificationType.Error, modelToValidate, "DisplayName");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks if the model has a valid file id.
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="modelToValidate">The model to validate.</param>
        /// <returns> Returns a ValidationMessage instance or null.</returns>
        private ValidationMessage ValidateId(object id, ModelBase modelToValidate)
        {
            // Mirrors the name rule: an empty id with an empty name is an error, while an empty id
            // alone only produces an Info message.
            if (modelToValidate is Sample && string.IsNullOrEmpty(id as string) == true && string.IsNullOrEmpty((modelToValidate as Sample).DisplayName) == true)
            {
                return new ValidationMessage(Notification.NameAndIdMustNotBeEmpty, NotificationType.Error, modelToValidate, "Id");
            }

            if (id == null || (id as string).Trim() == "")
            {
                return new ValidationMessage(Notification.Sample_NoId, NotificationType.Info, _sample, "Id");
            }

            //Check
            string newId = Convert.ToString(id);
            // Ids longer than 255 characters are rejected before the uniqueness lookup.
            if (newId.Length > 255)
            {

                return new ValidationMessage(Notification.StringTooLong, NotificationType.Error, _sample, "Id");
            }

            //Check if there is another sample with the same id
            if(Project.IsUniqueId(_sample, newId))
                return null;

            return new ValidationMessage(Notification.Sample_IdNotUnique, NotificationType.Error, _sample, "Id");
        }

        /// <summary>
        /// Checks if the model has a valid concentration.
        /// </summary>
        /// <param name="conc">The concentration in μMol/l.</param>
        /// <returns>Returns a ValidationMessage instance or null.</returns>
        private ValidationMessage ValidateConcentration(object conc)
        {
            if (conc == null)
            {
                return new ValidationMessage(Notification.Sample_InvalidConcentration, NotificationType.Error, _sample, "Concentration");
            }

            String concString = conc.ToString();

            // if user hits backspace leaving the textbox empty (as ist is not saved i neither notification)
            // or another action is disabled while user still hits backspace and endless loop is created leading to a crash of the application
            if (concString.Equals(String.Empty) || concString.Equals("\b"))
            {
                return null;
            }

            double concDouble;
            // Uses double.TryParse with the current culture; text that cannot be parsed is an
            // error.
            Boolean result = double.TryParse(concString, out concDouble);

            if (!result)
                return new ValidationMessage(Notification.Sample_InvalidConcentration, NotificationType.Error, _sample, "Concentration");

            // Zero is accepted; any value below 0.01, negatives included, is an error. For
            // example, 0.005 and -1 fail, while 0.01 passes.
            if (concDouble == 0) return null;

            if (concDouble < 0.01)
                return new ValidationMessage(Notification.Sample_InvalidConcentration, NotificationType.Error, _sample, "Concentration");
            else
                return null;
        }
    }
}
