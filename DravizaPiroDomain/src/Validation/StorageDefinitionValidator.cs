using System.Collections.Generic;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Validates a storage definition: its name, and whether it has positions for all its samples.
    /// It is validated again after its positions are rearranged or its components change.
    /// </summary>
    public class StorageDefinitionValidator : ObjectValidatorBase
    {
        private StorageDefinition _definition;

        #region IValidator implementation
        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            _definition = objectToValidate as StorageDefinition;
            DomainObject = _definition;

            if (ShouldUnregisterMessages)
            {
                Project.UnregisterModelFromValidationMessages(_definition, false);
            }

            var messages = new List<ValidationMessage>();
            ValidationMessage vm = null;

            #region Name
            vm = ValidateName(_definition.DisplayName, _definition);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Positions
            vm = ValidatePositionCount();
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Components
            ValidateComponents(_definition);
            #endregion

            // Null, not an empty list, means nothing is wrong.
            if (messages.Count == 0)
            {
                return null;
            }

            if (ShouldRegisterMessages)
            {
                Project.RegisterValidationMessages(messages, _definition);
            }

            return messages;
        }

        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            return ValidateNameInArea(Project.FindFunctionalArea<StorageArea>(), name, modelToValidate);
        }
        #endregion

        #region protected methods
        /// <summary>
        /// A name may not be empty and must be unique among the definitions of the given area
        /// (case-insensitive; the validated object itself is skipped).
        /// </summary>
        protected ValidationMessage ValidateNameInArea(ContentArea area, string name, ModelBase modelToValidate)
        {
            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.PropertyCannotBeEmpty, NotificationType.Error, modelToValidate, "DisplayName");
            }

            if (area != null)
            {
                foreach (PositionGroup definition in area.PositionGroups)
                {
                    // A null modelToValidate compares against every definition.
                    if (modelToValidate == null || definition.ObjectId != modelToValidate.ObjectId)
                    {
                        if (definition.DisplayName.ToLower() == name.ToLower())
                        {
                            return new ValidationMessage(Notification.NameNotUnique, NotificationType.Error, modelToValidate, "DisplayName");
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Validates the components of the definition; they register their own messages. Storage
        /// components have no validator of their own.
        /// </summary>
        protected virtual void ValidateComponents(StorageDefinition definition)
        {
        }
        #endregion

        #region private methods
        /// <summary>
        /// The definition needs a position for each sample (times the repeat count of a reaction).
        /// </summary>
        private ValidationMessage ValidatePositionCount()
        {
            if (_definition.HasLowerPositionsThanSamples)
            {
                return new ValidationMessage(Notification.NotEnoughPositionsFree, NotificationType.Error, _definition, "Positions");
            }

            return null;
        }
        #endregion
    }
}
