/*
 * The command takes the rows of the dialog's current mode, gathers the samples read for them and
 * hands them to the dialog's import filter in one call. On success it closes the dialog. Any
 * exception is shown as an error message, and the dialog stays open. Whether it can run follows
 * the view model's CanImport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardImportFilters.Common.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Imports the samples read for the dialog's rows (the segments, or the storage plates)
    /// through the dialog's filter, as one undoable step, and closes the dialog.
    /// </summary>
    public class ImportEasyMAGCmd : ApplicationCommandBase
    {
        private EasyMAGImportViewModel _viewModel;

        public ImportEasyMAGCmd(IApplicationController appCtrl, EasyMAGImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Storage import mode uses the storage plate rows, otherwise the vessel rows. The
                // cast gives both branches of the conditional one type.
                IEnumerable<VesselsItemViewModel> rows = _viewModel.IsStorageImport ? _viewModel.StorageImportPlateList : (IEnumerable<VesselsItemViewModel>)_viewModel.VesselList;
                // Rows without a file or without read samples are skipped. For example, of three
                // rows where one has no file, only the samples of the other two are imported.
                List<SampleImport> samples = rows.Where(row => !string.IsNullOrEmpty(row.File) && row.SampleImport != null)
                    .SelectMany(row => row.SampleImport).ToList();
                _viewModel.SampleImportFilter.Import(samples);
                // This is reached only when Import returned without throwing.
                _viewModel.Close();
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel.CanImport;
        }
    }
}
