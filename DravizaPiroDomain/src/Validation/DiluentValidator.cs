namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Validates diluents. Only the name is checked: it may not be empty and must be unique among
    /// the diluents of the project.
    /// </summary>
    public class DiluentValidator : ObjectValidatorBase
    {
        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.PropertyCannotBeEmpty, NotificationType.Error, modelToValidate, "DisplayName");
            }

            DiluentArea diluentArea = Project.FindFunctionalArea<DiluentArea>();
            if (diluentArea != null)
            {
                foreach (var diluent in diluentArea.ContentList)
                {
                    // A null modelToValidate compares against every diluent.
                    if (modelToValidate == null || diluent.ObjectId != modelToValidate.ObjectId)
                    {
                        if (diluent.DisplayName.ToLower() == name.ToLower())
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
