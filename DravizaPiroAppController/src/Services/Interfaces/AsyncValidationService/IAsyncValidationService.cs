namespace Draviza.Piro.AppController.Services.Interfaces.AsyncValidationService
{
    /// <summary>
    /// Validates the current project in the background whenever its data changes, so that the
    /// project's validation messages stay current without blocking the user interface.
    /// </summary>
    public interface IAsyncValidationService
    {
        /// <summary>
        /// Starts listening to data changes; calling it again has no further effect.
        /// </summary>
        void Init();
    }
}
