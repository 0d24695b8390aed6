using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel;
using RocheCyclerExportFilter.View.Interface;

namespace RocheCyclerExportFilter.ViewModel
{
    /// <summary>
    /// The dialog of a cycler plate export: the plate to export and, besides the text settings,
    /// what the target name of each reaction is.
    /// </summary>
    public class RocheCyclerExportViewModel : CSVExportViewModel
    {
        public RocheCyclerExportViewModel(IRocheCyclerExportView view, IApplicationController appCtrl)
            : base(view, appCtrl)
        {
        }

        public ReactionExportTargetName TargetName { get; set; } = ReactionExportTargetName.MasterMix;
    }
}
