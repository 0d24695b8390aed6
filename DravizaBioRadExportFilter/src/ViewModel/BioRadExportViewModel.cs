/*
 * Provides the Bio-Rad export dialog's view model on top of the cycler export view model; since
 * the part is non-shared, each request to the container gets a new instance with its own commands
 * and defaults.
 */
using System.ComponentModel.Composition;
using Draviza.BioRadExportFilter.View.Interface;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel.ApplicationCommands;
using Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel;
using Draviza.BioRadExportFilter.ViewModel.ApplicationCommands;
using RocheCyclerExportFilter.ViewModel;
using RocheCyclerExportFilter.View.Interface;

namespace Draviza.BioRadExportFilter.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BioRadExportViewModel : RocheCyclerExportViewModel
    {
        [ImportingConstructor]
        public BioRadExportViewModel(IBioRadExportView view, IApplicationController appCtrl)
            : base(view, appCtrl)
        {
            // Comma separator and headers start on; the filter's LoadSettings can overwrite both
            // from the registry afterwards.
            IsCommaSeparatorChecked = true;
            IsFileHasHeadersChecked = true;
            // Uses the same registry path as the filter's SaveSettings and LoadSettings.
            SaveFileApplicationCommand = new SaveFileApplicationCmd(_applicationController, this, @"\Settings\StandardExportFilters\BioRadExportFilter");
            // Swaps in the command that writes through BioRadExportWriter.
            ExportReactionsApplicationCommand = new BioRadExportReactionsAppCmd(_applicationController, this);
        }
    }
}
