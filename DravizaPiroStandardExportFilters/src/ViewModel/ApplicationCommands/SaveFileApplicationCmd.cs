using System.Waf.Applications.Services;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Microsoft.Win32;

namespace Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Lets the user choose the export file, starting in the folder of the current one or, without
    /// one, in the export folder kept under the filter's settings.
    /// </summary>
    public class SaveFileApplicationCmd : ApplicationCommandBase
    {
        private readonly CSVExportViewModel _viewModel;
        private readonly string _settingsPath;

        /// <param name="settingsPath">The filter's settings key below the program's registry root.</param>
        public SaveFileApplicationCmd(IApplicationController appCtrl, CSVExportViewModel viewModel, string settingsPath)
            : base(appCtrl)
        {
            _viewModel = viewModel;
            _settingsPath = settingsPath;
        }

        public override void Execute(object parameter)
        {
            string initialName = _viewModel.ExportFilename;
            if (string.IsNullOrEmpty(initialName))
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(Branding.RegistryRoot + _settingsPath, false);
                initialName = key != null ? key.GetValue("ExportFolder", "").ToString() : Branding.MyDocumentsDir;
            }
            FileDialogResult result = ApplicationContext.Context().CompositionContainer.GetExportedValue<IFileDialogService>()
                .ShowSaveFileDialog(new FileType("CSV", ".csv"), initialName, true);
            if (result.IsValid)
            {
                _viewModel.ExportFilename = result.FileName;
                // The dialog has asked about overwriting.
                _viewModel.ExportFilenameValidated = true;
            }
        }
    }
}
