using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Validates a reaction definition like a storage definition (name unique among the reactions,
    /// positions for all samples and repeats) and validates each of its reaction components.
    /// </summary>
    public class ReactionDefinitionValidator : StorageDefinitionValidator
    {
        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            return ValidateNameInArea(Project.FindFunctionalArea<ReactionArea>(), name, modelToValidate);
        }

        /// <summary>
        /// Component validators register their own messages in the project, so none of them appear
        /// in the list returned by Validate.
        /// </summary>
        protected override void ValidateComponents(StorageDefinition definition)
        {
            foreach (ReactionComponent component in definition.Components)
            {
                var rcv = new ReactionComponentValidator();
                rcv.ShouldRegisterMessages = this.ShouldRegisterMessages;
                rcv.Project = this.Project;
                rcv.Validate(component);
            }
        }
    }
}
