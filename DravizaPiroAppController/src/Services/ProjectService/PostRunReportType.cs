namespace Draviza.Piro.AppController.Services.ProjectService
{
    /// <summary>
    /// The two post-run reports: the full report, and the short one that lists only the errors
    /// and warnings of the run. Both are stored in the project archive after a run.
    /// </summary>
    public enum PostRunReportType
    {
        Normal,
        OnlyErrorsAndWarnings
    }
}
