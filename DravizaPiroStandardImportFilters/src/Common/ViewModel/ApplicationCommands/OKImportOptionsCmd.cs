/*
 * Saves the two folder paths from the import options dialog to the current user's registry, lets
 * the easyMAG import dialog refresh its vessels, and closes the options dialog. The command is
 * enabled only while the options view model reports CanSave.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Microsoft.Win32;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.StandardImportFilters.Common.ViewModel.ApplicationCommands
{
    public class OKImportOptionsCmd : ApplicationCommandBase
    {
        private ImportOptionsViewModel _viewModel = null;
        private EasyMAGImportViewModel _parent;

        public OKImportOptionsCmd(IApplicationController appCtrl, ImportOptionsViewModel viewModel, EasyMAGImportViewModel parent)
            :
            base(appCtrl)
        {
            _viewModel = viewModel;
            _parent = parent;
        }
        /// <summary>
        /// Instances built with this constructor have no parent, so Execute skips PathChanged.
        /// </summary>
        public OKImportOptionsCmd(ImportOptionsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // CreateSubKey opens the key or creates it, so the first save also works on a profile
            // with no settings yet. This is the same key and value that
            // BarcodeVesselReader.FileFromBarcode and EasyMAGImportViewModel.SampleDataLocation
            // read.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + "\\Settings\\StandardImportFilters\\EasyMAGImportFilter");
            key.SetValue("SampleDataLocation", _viewModel.EasyMAGPath, RegistryValueKind.String);

            key = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + "\\Settings\\StandardImportFilters\\StorageTubeImportFilter");
            key.SetValue("StorageTubeDataLocation", _viewModel.StorageTubePath, RegistryValueKind.String);
		 
            // This runs after both registry writes, so anything the parent's vessels read from
            // these keys already sees the new paths.
            _parent?.PathChanged();
            _viewModel.Close();
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel.CanSave;
        }
    }
}
