using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Imports the samples of the preview through the dialog's filter (one undoable step), keeps
    /// the dialog's settings and closes it. With "create new group" the samples join a new sample
    /// group named after the import file.
    /// </summary>
    public class ImportSamplesAppCmd : ApplicationCommandBase
    {
        private CSVSampleImportViewModel _viewModel;

        public ImportSamplesAppCmd(IApplicationController appCtrl, CSVSampleImportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                List<SampleImport> samples = _viewModel.SamplesToImport.ToList();
                if (_viewModel.IsCreateNewGroupChecked)
                {
                    var sampleGroup = new SampleGroup();
                    sampleGroup.DisplayName = NewSampleGroupName();
                    foreach (SampleImport sample in samples)
                    {
                        sample.ClearSampleGroups();
                        sample.AddSampleGroup(sampleGroup);
                    }
                }
                _viewModel.SampleImportFilter.Import(samples);
                _viewModel.SampleImportFilter.SaveSettings();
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

        /// <summary>
        /// The import file's name, with a number added while a sample group of that name exists.
        /// </summary>
        private string NewSampleGroupName()
        {
            string name = Path.GetFileNameWithoutExtension(_viewModel.ImportFilename);
            List<string> existingNames = _viewModel.ExistingSampleGroups.Select(g => g.DisplayName.ToLower()).ToList();
            string newName = name;
            for (int i = 2; existingNames.Contains(newName.ToLower()); i++)
            {
                newName = name + " " + i;
            }
            return newName;
        }
    }
}
