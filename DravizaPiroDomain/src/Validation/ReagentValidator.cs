namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Validates reagents. Only the name is checked: it may not be empty and must be unique among
    /// the reagents of the project.
    /// </summary>
    public class ReagentValidator : ObjectValidatorBase
    {
        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.PropertyCannotBeEmpty, NotificationType.Error, modelToValidate, "DisplayName");
            }

            ReagentsArea reagentsArea = Project.FindFunctionalArea<ReagentsArea>();
            if (reagentsArea != null)
            {
                foreach (var reagent in reagentsArea.ContentList)
                {
                    // A null modelToValidate compares against every reagent.
                    if (modelToValidate == null || reagent.ObjectId != modelToValidate.ObjectId)
                    {
                        if (reagent.DisplayName.ToLower() == name.ToLower())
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
