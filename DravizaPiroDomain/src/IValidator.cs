using System.Collections.Generic;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Validates a kind of model object and registers the messages in the project.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Gets or sets whether messages are registered in the project.
        /// </summary>
        bool ShouldRegisterMessages { get; set; }

        /// <summary>
        /// Gets or sets whether old messages are unregistered from the project.
        /// </summary>
        bool ShouldUnregisterMessages { get; set; }

        /// <summary>
        /// Gets or sets the project the messages are registered in.
        /// </summary>
        Project Project { get; set; }

        /// <summary>
        /// Gets or sets the object that is validated.
        /// </summary>
        ModelBase DomainObject { get; set; }

        List<ValidationMessage> Validate();

        List<ValidationMessage> Validate(ModelBase objectToValidate);

        ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject);

        ValidationMessage ValidateName(string value, ModelBase modelToValidate);
    }
}
