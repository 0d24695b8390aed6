namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Validates sample groups. Only the name is checked: it may not be empty and must be unique
    /// among the sample groups of the project.
    /// </summary>
    public class SampleGroupValidator : ObjectValidatorBase
    {
        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.PropertyCannotBeEmpty, NotificationType.Error, modelToValidate, "DisplayName");
            }

            SampleArea sampleArea = Project.FindFunctionalArea<SampleArea>();
            if (sampleArea != null)
            {
                foreach (PositionGroup sampleGroup in sampleArea.PositionGroups)
                {
                    // A null modelToValidate compares against every sample group.
                    if (modelToValidate == null || sampleGroup.ObjectId != modelToValidate.ObjectId)
                    {
                        if (sampleGroup.DisplayName.ToLower() == name.ToLower())
                        {
                            return new ValidationMessage(Notification.NameNotUnique, NotificationType.Error, modelToValidate, "DisplayName");
                        }
                    }
                }
            }

            return null;
        }
    }
}
