using Draviza.Piro.StandardExportFilters.TextExportFilter.View.Interface;

namespace RocheCyclerExportFilter.View.Interface
{
    /// <summary>
    /// The dialog of a cycler plate export.
    /// </summary>
    public interface IRocheCyclerExportView : ICSVExportView
    {
    }
}
