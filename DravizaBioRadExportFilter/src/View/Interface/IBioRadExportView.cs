using RocheCyclerExportFilter.View.Interface;

namespace Draviza.BioRadExportFilter.View.Interface
{
    /// <summary>
    /// The dialog of the Bio-Rad export.
    /// </summary>
    public interface IBioRadExportView : IRocheCyclerExportView
    {
    }
}
