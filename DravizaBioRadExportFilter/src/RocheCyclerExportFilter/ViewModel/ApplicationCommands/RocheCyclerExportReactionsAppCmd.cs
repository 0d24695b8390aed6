/*
 * Creates the writer for a cycler reaction export. A subclass supplies its cycler's writer through
 * GetExportWriter, and CreateExportWriter gives that writer the target name read from the view
 * model at the moment the writer is made.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel.ApplicationCommands;
using Draviza.Piro.StandardExportFilters.TextExportFilter.Writer;
using RocheCyclerExportFilter.Writer;

namespace RocheCyclerExportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Exports the selected plate's reactions with the cycler's writer and the target name chosen.
    /// </summary>
    public abstract class RocheCyclerExportReactionsAppCmd : ExportReactionsAppCmd
    {
        /// <summary>
        /// Hides the base command's view model field with the cycler type; both constructors set
        /// it, so TargetName can be read without a cast.
        /// </summary>
        protected new RocheCyclerExportViewModel _viewModel;

        protected RocheCyclerExportReactionsAppCmd(IApplicationController appCtrl, RocheCyclerExportViewModel viewModel)
            : base(appCtrl, viewModel)
        {
            _viewModel = viewModel;
        }

        protected RocheCyclerExportReactionsAppCmd(RocheCyclerExportViewModel viewModel)
            : base(viewModel)
        {
            _viewModel = viewModel;
        }

        protected abstract RocheCyclerExportWriter GetExportWriter();

        protected override CSVExportWriter CreateExportWriter()
        {
            RocheCyclerExportWriter writer = GetExportWriter();
            writer.TargetName = _viewModel.TargetName;
            return writer;
        }
    }
}
