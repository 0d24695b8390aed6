using System;
using System.Collections.Generic;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Checks common to dilutions and normalizations (<see cref="DilutionBase"/>). The derived
    /// validators unregister and register the messages; these checks only build them.
    /// </summary>
    public abstract class DilutionBaseValidator : ObjectValidatorBase
    {
        /// <summary>
        /// Token of the warning that samples of the source group are left out.
        /// </summary>
        protected const Notification SAMPLES_FILTERED_OUT = Notification.SamplesFilteredOutDueToInvalidConcentration;

        /// <summary>
        /// The dilution or normalization being validated.
        /// </summary>
        protected DilutionBase _dilutionBase;

        /// <summary>
        /// Validates name, filtered out samples and the volumes of the wells. Returns an empty list
        /// when everything is fine.
        /// </summary>
        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            _dilutionBase = objectToValidate as DilutionBase;
            var messages = new List<ValidationMessage>();

            ValidationMessage message = ValidateName(_dilutionBase.DisplayName, _dilutionBase);
            if (message != null)
            {
                messages.Add(message);
            }

            if (_dilutionBase.SampleGroup != null)
            {
                message = ValidateSamplesFilteredOutDueInvalidConcentrations();
                if (message != null)
                {
                    messages.Add(message);
                }
            }

            foreach (Position position in _dilutionBase.Positions)
            {
                message = ValidateVolumeOfWellAndCreatedVolume(position.Allocation as Well);
                if (message != null)
                {
                    messages.Add(message);
                }
            }

            return messages;
        }

        /// <summary>
        /// Validates the properties common to dilutions and normalizations; returns null for any
        /// other property, so that the derived validator checks it.
        /// </summary>
        public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
        {
            _dilutionBase = modelObject as DilutionBase;
            propertyName = propertyName.Trim().ToLower();

            ValidationMessage message = null;
            switch (propertyName)
            {
                case "displayname":
                    message = ValidateName((string)value, modelObject);
                    if (message == null)
                    {
                        message = ValidateDisplayNameBase(value, modelObject);
                    }
                    break;

                case "countmixing":
                    if (!ValidateIntegerField(value, 0, int.MaxValue))
                    {
                        message = new ValidationMessage(Notification.InvalidCountMixing, NotificationType.Error, modelObject, "CountMixing");
                    }
                    else if (Convert.ToInt32(value) > Project.MaxMixCount)
                    {
                        message = new ValidationMessage(Notification.MaxMixCountExceeded, NotificationType.Error, modelObject, "CountMixing");
                    }
                    break;

                case "minimumsampleconcentration":
                    if (!ValidateDoubleField(value, 0, double.MaxValue))
                    {
                        message = new ValidationMessage(Notification.InvalidConcentration_NonNegative, NotificationType.Error, modelObject, "MinimumSampleConcentration");
                    }
                    break;

                case "maximumsampleconcentration":
                    if (!ValidateDoubleField(value, 0, double.MaxValue))
                    {
                        message = new ValidationMessage(Notification.InvalidConcentration_NonNegative, NotificationType.Error, modelObject, "MaximumSampleConcentration");
                    }
                    break;
            }
            return message;
        }

        /// <summary>
        /// A name may not be empty and must be unique among the dilutions and normalizations of the
        /// project (case-insensitive; the validated object itself is skipped).
        /// </summary>
        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.PropertyCannotBeEmpty, NotificationType.Error, modelToValidate, "DisplayName");
            }

            var areas = new List<ContentArea>();
            areas.Add(Project.FindFunctionalArea<DilutionArea>());
            areas.Add(Project.FindFunctionalArea<NormalizationArea>());
            foreach (ContentArea area in areas)
            {
                if (area == null)
                {
                    continue;
                }
                foreach (PositionGroup group in area.PositionGroups)
                {
                    if (modelToValidate != null && group.ObjectId == modelToValidate.ObjectId)
                    {
                        continue;
                    }
                    if (group.DisplayName.ToLower() == name.ToLower())
                    {
                        return new ValidationMessage(Notification.NameNotUnique, NotificationType.Error, modelToValidate, "DisplayName");
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Warns when samples of the source group are left out because of their concentration.
        /// </summary>
        protected virtual ValidationMessage ValidateSamplesFilteredOutDueInvalidConcentrations()
        {
            foreach (Content content in _dilutionBase.SampleGroup.ContentList)
            {
                Sample sample = content as Sample;
                if (sample != null && _dilutionBase.IsSampleFilteredOut(sample))
                {
                    return new ValidationMessage(SAMPLES_FILTERED_OUT, NotificationType.Warning, _dilutionBase, "");
                }
            }
            return null;
        }
    }
}
