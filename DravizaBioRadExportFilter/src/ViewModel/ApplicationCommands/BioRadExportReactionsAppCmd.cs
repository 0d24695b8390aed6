/*
 * Specializes the base reaction export command for Bio-Rad: it makes a BioRadExportWriter from the
 * view model's file name and encoding and gives ".csv" as the allowed file extension.
 */
using RocheCyclerExportFilter.Writer;
using RocheCyclerExportFilter.ViewModel;
using Draviza.Piro.AppController.Interfaces;
using RocheCyclerExportFilter.ViewModel.ApplicationCommands;

namespace Draviza.BioRadExportFilter.ViewModel.ApplicationCommands
{
    public class BioRadExportReactionsAppCmd : RocheCyclerExportReactionsAppCmd
    {
        public BioRadExportReactionsAppCmd(IApplicationController appCtrl, RocheCyclerExportViewModel viewModel)
            : base(appCtrl, viewModel)
        {
        }

        public BioRadExportReactionsAppCmd(RocheCyclerExportViewModel viewModel)
            : base(viewModel)
        {
        }

        protected override RocheCyclerExportWriter GetExportWriter()
        {
            // Filename and encoding are read at the moment the writer is made.
            return new Writer.BioRadExportWriter(_viewModel.ExportFilename, _viewModel.SelectedEncoding);
        }

        protected override string GetAllowedExtension()
        {
            return ".csv";
        }
    }
}
