using System;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Base class of all object validator classes.
    /// </summary>
    public class ObjectValidatorBase : IValidator
    {
        private bool _shouldRegister = true;
        private bool _shouldUnregister = true;
        private Project _project;
        private ModelBase _domainObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectValidatorBase"/> class.
        /// </summary>
        public ObjectValidatorBase()
        {
        }

        /// <summary>
        /// Indicates wether the Validator should register ValidationMessages in the Project or not.
        /// </summary>
        public bool ShouldRegisterMessages
        {
            get { return _shouldRegister; }
            set { _shouldRegister = value; }
        }

        /// <summary>
        /// Indicates wether the Validator should unregister ValidationMessages in the Project or not.
        /// </summary>
        public bool ShouldUnregisterMessages
        {
            get { return _shouldUnregister; }
            set { _shouldUnregister = value; }
        }


        /// <summary>
        /// Validates an integer field (as a string) and checks if it lies in the handed over range.
        /// </summary>
        /// <param name="valueObject">The valueObject.</param>
        /// <param name="minValue">Minimum allowed value of <paramref name="valueObject"/>.</param>
        /// <param name="maxValue">Maximum allowed value of <paramref name="valueObject"/>.</param>
        /// <returns></returns>
        public static bool ValidateIntegerField(object valueObject, int minValue = 0, int maxValue = int.MaxValue)
        {
            int intValue = 0;
            // ToString is called before parsing, so a null valueObject throws instead of failing
            // validation; an int 42 and the string "42" validate alike.
            var stringValue = valueObject.ToString();
            var isValueCorrect = int.TryParse(stringValue, out intValue);

            // Both bounds are inclusive: with the defaults, 0 and int.MaxValue pass and -1 fails.
            if (!isValueCorrect ||
                intValue < minValue ||
                intValue > maxValue
                )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates a double field (as a string) and checks if it lies in the handed over range.
        /// </summary>
        /// <param name="valueObject">The valueObject.</param>
        /// <param name="minValue">Minimum allowed value of <paramref name="valueObject"/>.</param>
        /// <param name="maxValue">Maximum allowed value of <paramref name="valueObject"/>.</param>
        /// <returns></returns>
        public static bool ValidateDoubleField(object valueObject, double minValue = 0.0, double maxValue = Double.MaxValue)
        {
            Double doubleValue = 0;
            var stringValue = valueObject.ToString();
            // Parsing uses the current culture, so whether "1,5" parses as a decimal depends on
            // the thread's culture settings.
            var isValueCorrect = Double.TryParse(stringValue, out doubleValue);

            if (!isValueCorrect ||
                doubleValue < minValue ||
                doubleValue > maxValue
                )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates a string field and checks if the name is unique for the handed over model collection.
        /// </summary>
        /// <param name="modelBases">The model bases.</param>
        /// <param name="nameToValidate">The name to validate.</param>
        /// <returns></returns>
        public bool ValidateUniqueStringField(IEnumerable<ModelBase> modelBases, string nameToValidate)
        {
            // The object being validated is excluded, so an unchanged name never collides with
            // itself. Matching is case-insensitive: "Mix A" and "mix a" count as duplicates.
            int nbrNames = modelBases.Where(o => o != DomainObject && o.DisplayName.ToLower() == nameToValidate.ToLower()).Count();

            if (nbrNames > 0)
                return false;

            return true;
        }
   

        /// <summary>
        /// Registers or unregisters a <see cref="ValidationMessage" /> on the <see cref="Project"/>.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void RegisterMessage(ValidationMessage message, string field, ModelBase modelObject)
        {
            // When unregistering is on, a null message clears the stale messages of this field,
            // and a non-null message clears every message of the model except itself, before
            // registering.
            if (ShouldUnregisterMessages && message == null)
                Project.UnregisterValidationMessagesForField(field, modelObject);
            else if (ShouldUnregisterMessages && message != null)
                Project.UnregisterAllValidationMessagesForModelExcept(message, modelObject);

            // ShouldRegisterMessage can be true for a null message, so the null check is still
            // needed here.
            if (ShouldRegisterMessage(message) && message != null)
                Project.RegisterValidationMessage(message, modelObject);
        }

        #region common validations
        /// <summary>
        /// Validates if the specified well can hold the created content. (Without diluent)
        /// </summary>
        /// <param name="well">The well.</param>
        /// <returns></returns>
        protected virtual ValidationMessage ValidateVolumeOfWellAndCreatedVolume(Well well)
        {
            if (well != null)
            {
                if (well.Content != null)
                {
                    // Alternative wells add their capacity below, so this starts as the primary
                    // well's capacity and may grow.
                    int totalCapacity = well.TotalCapacity; //old well capacity
                    int usedCapacity = well.Content.TotalOutgoingVolume; //to compare content volume with usedCapacity
                    int necessaryVolume = well.Content.TotalNecessaryVolume; //Already accounted dead volume: necessary volume includes dead volume an predispensing

                    //in case of alternative wells I also have to include the capacity of the alternative wells
                    if (well.Content.HasAlternativeWells)
                    {
                        totalCapacity += well.Content.AlternativeWells.Select(w => w.TotalCapacity).Sum();
                    }

                    // The first check compares the necessary volume, which already includes dead
                    // volume, against raw capacity. For example, capacity 100 + 50 alternative =
                    // 150 and necessary 160 gives an error.
                    if (totalCapacity < necessaryVolume)
                    {
                        return new ValidationMessage(Notification.TotalNecessaryContentGreaterThanWell, NotificationType.Error, well.Content);
                    }
                    else
                    {
                        // When nothing is drawn and nothing is needed, the comparisons below are
                        // skipped entirely.
                        if (usedCapacity == 0 && necessaryVolume == 0)
                            return null;

                        // Outgoing volume must fit in the capacity minus the dead volume of all
                        // wells. For example, capacity 150, dead volumes 10 + 5 leaves 135 usable.
                        // It must also not exceed the necessary volume minus the primary dead
                        // volume. This line reads AlternativeWells without the HasAlternativeWells
                        // guard used above.
                        if (usedCapacity > (totalCapacity - well.DeadVolume - well.Content.AlternativeWells.Select(w => w.DeadVolume).Sum())
                            || ((usedCapacity > (necessaryVolume - well.DeadVolume)) && usedCapacity > 0))
                        {
                            return new ValidationMessage(Notification.UsedVolumeGreaterThanExistingVolume, NotificationType.Error, well.Content);
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region IValidator implementation
        /// <summary>
        /// Gets or sets the object that is validated
        /// </summary>
        /// <value></value>
        public ModelBase DomainObject
        {
            get { return _domainObject; }
            set { _domainObject = value; }
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <returns>
        /// List of validation messages.
        /// </returns>
        public virtual List<ValidationMessage> Validate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <param name="objectToValidate">The object to validate.</param>
        /// <returns>
        /// List of validation messages.
        /// </returns>
        public virtual List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Validates the specified property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        /// <param name="modelObject"></param>
        /// <returns></returns>
        public virtual ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Validates the name of the object. 
        /// </summary>
        /// <remarks>the name of the object needs to be unique and may not be empty</remarks>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public virtual ValidationMessage ValidateName(string value, ModelBase modelToValidate)
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Validates the name of the object up to all the project objects, whether another object with the same have already been added to the project or ot..
        /// </summary>
        /// <remarks>the name of the object needs to be unique and may not be empty, it's called when the rule from a more specific object meets</remarks>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public ValidationMessage ValidateDisplayNameBase(Object value, ModelBase modelObject)
        {
            ValidationMessage result = null;

            // The name is checked against every other validator type in turn. The first non-null
            // message wins, and the remaining checks are skipped. The object's own type is
            // skipped, since its validator is expected to have checked it already.
            if (result == null && modelObject.GetType() != typeof(Domain.Reagent))
            {
                // Only ShouldRegisterMessages is copied to the borrowed validator. Its Project and
                // ShouldUnregisterMessages come from the validation engine.
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.Reagent>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.Mix))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.Mix>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.Diluent))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.Diluent>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.Sample))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.Sample>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            // A StandardGroup is treated like a StandardDefinition here, so its name is not
            // compared against StandardDefinition names.
            if (result == null && modelObject.GetType() != typeof(Domain.StandardDefinition) && modelObject.GetType() != typeof(StandardGroup))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.StandardDefinition>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.SampleGroup))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.SampleGroup>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.ReactionDefinition))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.ReactionDefinition>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.NormalizationDefinition))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.NormalizationDefinition>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.DilutionDefinition))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.DilutionDefinition>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            if (result == null && modelObject.GetType() != typeof(Domain.FunctionalAreas.StorageDefinition))
            {
                IValidator nameValidator = Project.GetValidationEngine().GetValidator<Domain.FunctionalAreas.StorageDefinition>();
                nameValidator.ShouldRegisterMessages = this.ShouldRegisterMessages;
                result = nameValidator.ValidateName((string)value, modelObject);
            }

            return result;
        }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>The project.</value>
        public Project Project
        {
            get { return _project; }
            set { _project = value; }
        }

        /// <summary>
        /// Determines whether the specified <see cref="ValidationMessage" /> should be registered in the Project or not.
        /// </summary>
        /// <param name="vm">The <see cref="ValidationMessage" />.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="ValidationMessage" /> should be registered in the Project or not; otherwise, <c>false</c>.
        /// </returns>
        protected bool ShouldRegisterMessage(ValidationMessage vm)
        {
            // When registration is off, a message is still registered if it has a defined
            // notification type. Null and Undefined messages are then dropped.
            if (ShouldRegisterMessages == true)
                return true;

            if (ShouldRegisterMessages == false && vm != null && vm.NotificationType != NotificationType.Undefined)
                return true;

            return false;
        }
    }
}
