namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Severity of a <see cref="ValidationMessage"/> or of a line shown to the user.
    /// </summary>
    public enum NotificationType
    {
        Undefined,
        Error,
        Warning,
        Info,
        Information,
        Message,
        Important,
        Ok
    }
}
