using System.Collections.Generic;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Validates a mix component (the transport of a reagent or diluent into a mix). The diluent's
    /// volume is set by the mix (clamped at 0), so only the volume itself is checked here; whether
    /// the components fit the volume per reaction is checked by the <see cref="MixValidator"/>.
    /// </summary>
    public class MixComponentValidator : ObjectValidatorBase
    {
        private MixComponent _component;

        #region IValidator implementation
        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            _component = objectToValidate as MixComponent;
            DomainObject = _component;

            if (ShouldUnregisterMessages)
            {
                Project.UnregisterModelFromValidationMessages(_component, false);
            }

            var messages = new List<ValidationMessage>();

            ValidationMessage vm = ValidateVolume(_component.Volume);
            if (vm != null)
            {
                messages.Add(vm);
            }

            // Null, not an empty list, means nothing is wrong.
            if (messages.Count == 0)
            {
                return null;
            }

            if (ShouldRegisterMessages)
            {
                Project.RegisterValidationMessages(messages, _component);
            }

            return messages;
        }

        public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
        {
            _component = modelObject as MixComponent;
            propertyName = propertyName.Trim().ToLower();

            ValidationMessage vm = null;
            string field = "";

            switch (propertyName)
            {
                case "volume":
                    vm = ValidateVolume(value);
                    field = "Volume";
                    break;
                default:
                    throw new System.ArgumentException("The handed over propertyName does not exist: " + propertyName);
            }

            RegisterMessage(vm, field, _component);
            return vm;
        }
        #endregion

        #region private methods
        /// <summary>
        /// The volume must be a whole number from 0 to 100000000 (the input maximum of the other
        /// volumes).
        /// </summary>
        private ValidationMessage ValidateVolume(object volumeObj)
        {
            int volume = 0;
            string volumeString = volumeObj.ToString();
            bool isVolumeCorrect = int.TryParse(volumeString, out volume);

            if (!isVolumeCorrect || volume < 0)
                return new ValidationMessage(Notification.MixComponent_InvalidVolume, NotificationType.Error, _component, "Volume");

            if (volume > Project.MaxVolumeInput)
                return new ValidationMessage(Notification.MaxInputVolumeExceeded, NotificationType.Error, _component, "Volume");

            return null;
        }
        #endregion
    }
}
