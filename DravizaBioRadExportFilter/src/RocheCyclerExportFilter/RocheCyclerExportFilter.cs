using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.StandardExportFilters.TextExportFilter;

namespace RocheCyclerExportFilter
{
    /// <summary>
    /// The base of the cycler plate exports: a separated text export whose dialog is a
    /// RocheCyclerExportViewModel and whose writer puts a target name to each reaction.
    /// </summary>
    public abstract class RocheCyclerExportFilter : CSVExportFilter
    {
        protected RocheCyclerExportFilter(IApplicationController appController)
            : base(appController)
        {
        }
    }
}
