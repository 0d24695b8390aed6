/*
 * Command that exports the reactions of the plate passed to it into the .smp file chosen in the
 * export dialog. Execute checks the plate argument and, when needed, asks before replacing an
 * existing file. It then saves the dialog settings, builds a RotorGeneExportWriter from the view
 * model's filename, encoding and composition, and runs the filter's Export; on success the dialog
 * closes. The _inProgress flag makes CanExecute report false while an export runs and is cleared
 * when Execute finishes. CanExecute also requires a .smp filename in an existing folder and a
 * project with a reaction area.
 */
using System;
using System.Windows;
using System.Waf.Applications;
using Draviza.Piro.AppController.ExportFilters.Exceptions;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Common.Texts;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.Writer;
using System.IO;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Export the reactions
    /// </summary>
    public class RotorGeneExportReactionsAppCmd : ApplicationCommandBase
    {
        private RotorGeneExportViewModel _viewModel = null;
        /// <summary>
        /// Set once the export starts and reset in Execute's finally block, so CanExecute is
        /// blocked only during the export itself.
        /// </summary>
        private bool _inProgress = false;

        /// <summary>
        /// Creates the command for the export dialog's view model.
        /// </summary>
        /// <param name="appCtrl"></param>
        /// <param name="viewModel"></param>
        public RotorGeneExportReactionsAppCmd(IApplicationController appCtrl, RotorGeneExportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Export the definitions.
        /// </summary>
        /// <param name="parameter">The plate to export.</param>
        public override void Execute(object parameter)
        {
            // This check sits outside the try, so a wrong argument propagates to the caller
            // instead of showing an error dialog.
            if (!(parameter is Draviza.Piro.Domain.FluidPlate))
                throw new ArgumentException("Parameter must be of type fluid plate.");
            try
            {
                ExportReactionDefinitions(parameter);
            }
            catch (Exception e)
            {
                // Any other failure, including the filter's wrapped export error, is reported in
                // an error dialog and the view stays open.
                _applicationController.ShowErrorMessageDialog(e.Message, e);

            }
            finally
            {
                _inProgress = false;
            }
        }

        private void ExportReactionDefinitions(object parameter)
        {
            CheckCanExecute(parameter);

            //Check if file already exist
            if (!_viewModel.ExportFilenameValidated
                && !String.IsNullOrEmpty(_viewModel.ExportFilename)
                && File.Exists(_viewModel.ExportFilename))
            {
                // The prompt is skipped when the name came from the save-file dialog, because that
                // command marks it validated; typing or re-setting the name clears the flag.
                ModuleTextsCache moduleTexts = new ModuleTextsCache("Piro", "ExportReactionsAppCmd");
                string msg = moduleTexts.GetText("OverwriteFile", "'${FILE}' already exists. Do you want to replace the existing file?");
                // ${FILE} in the translated text is replaced by the full export path.
                msg = msg.Replace("${FILE}", this._viewModel.ExportFilename);

                MessageBoxResult res = MessageBox.Show(msg,
                                                ApplicationInfo.ProductName,
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Exclamation,
                                                MessageBoxResult.Yes);
                // Answering No returns without exporting; the finally block in Execute still
                // clears _inProgress.
                if (res == MessageBoxResult.No)
                    return;
            }

            _inProgress = true;
            // Raises a change notification for the command property right after _inProgress is
            // set, so bound controls re-read it while it reports false.
            _viewModel.RefreshDependencyProperty("ExportReactionsApplicationCommand");
            // Settings are stored before writing, so the encoding and folder persist even if the
            // export fails.
            _viewModel.ReactionExportFilter.SaveSettings();

            var exportFilter = _viewModel.ReactionExportFilter;
            // A new writer is created for each export and carries the chosen composition type. The
            // plate is assigned to it next, before Export walks PlateToExport.Positions.
            exportFilter.ExportWriter = new RotorGeneExportWriter(_viewModel.ExportFilename,
                                                                  _viewModel.SelectedEncoding,
                                                                  _viewModel.SelectedExportComposition.RotorGeneExportType);

            (exportFilter.ExportWriter as RotorGeneExportWriter).PlateToExport = parameter as Draviza.Piro.Domain.FluidPlate;
            try
            {
                exportFilter.Export();

                // The dialog closes only after a successful export.
                _viewModel.Close();
            }
            catch (IOException)
            {
                // An IOException caught here shows a warning about permissions or disk space and
                // leaves the dialog open.
                ModuleTextsCache moduleTexts = new ModuleTextsCache("Piro", "ExportReactionsAppCmd");
                this._applicationController.ShowWarningMessageDialog(
                    moduleTexts.GetText("DiskFullMessage", "Unable to save at the given target. Please make sure you have the propper permissions and the disk is not full."),false);
            }
        }

        /// <summary>
        /// Whether the reactions can be exported.
        /// </summary>
        /// <param name="parameter">null</param>
        /// <returns></returns>
        public override bool CanExecute(object parameter)
        {
            // Any exception, such as an invalid path character in FileInfo or a missing project,
            // is treated as not executable.
            try
            {
                if (_inProgress)
                    return false;
                if (String.IsNullOrEmpty(_viewModel.ExportFilename))
                    return false;
                // The extension match is case-sensitive: "run.smp" passes, while "run.SMP" and
                // "run.txt" do not.
                if (new FileInfo(_viewModel.ExportFilename).Extension != ".smp")
                    return false;
                Draviza.Piro.Domain.ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<Draviza.Piro.Domain.ReactionArea>();
                if (reactionArea == null)
                    return false;
                // Only the parent folder must exist; the file itself may or may not exist.
                if (!new FileInfo(_viewModel.ExportFilename).Directory.Exists)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
