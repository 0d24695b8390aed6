using System.Collections.Generic;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Validates normalizations with the checks common to dilutions and normalizations (name
    /// unique among both, filtered out samples, well volumes), and registers the messages.
    /// </summary>
    public class NormalizationDefinitionValidator : DilutionBaseValidator
    {
        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            NormalizationDefinition normalizationDefinition = objectToValidate as NormalizationDefinition;

            if (ShouldUnregisterMessages)
            {
                Project.UnregisterModelFromValidationMessages(normalizationDefinition, false);
            }

            List<ValidationMessage> messages = base.Validate(objectToValidate);

            // Null, not an empty list, means nothing is wrong.
            if (messages.Count == 0)
            {
                return null;
            }

            if (ShouldRegisterMessages)
            {
                Project.RegisterValidationMessages(messages, normalizationDefinition);
            }

            return messages;
        }
    }
}
