/*
 * Runs the reaction export from the dialog's view model and decides when it may run. Execute stops
 * with a warning when there are no reactions and asks before overwriting a file the save dialog
 * hasn't already confirmed. It then marks itself busy, saves the filter's settings and builds a
 * writer from the dialog's choices. It hands that writer to the filter, exports and closes the
 * dialog. CanExecute needs no running export, a separator, the extension from GetAllowedExtension
 * and an existing target folder. Subclasses can swap the writer and extension through the two
 * virtual methods.
 */
using System;
using System.IO;
using System.Waf.Applications;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.StandardExportFilters.TextExportFilter.Writer;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel.ApplicationCommands
{
    /// <summary>
    /// Exports the reactions through the view model's filter to the chosen file, with the separator,
    /// encoding, headers, plate information and reaction columns chosen in the dialog, and closes it.
    /// </summary>
    public class ExportReactionsAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// Static, so one texts cache serves every instance of the command.
        /// </summary>
        private static readonly ModuleTextsCache ModuleTexts = new ModuleTextsCache("Piro", "ExportReactionsAppCmd");
        protected CSVExportViewModel _viewModel;
        /// <summary>
        /// True only while Execute is running, and CanExecute reports false meanwhile; the finally
        /// block clears it on every exit path.
        /// </summary>
        private bool _inProgress;

        public ExportReactionsAppCmd(IApplicationController appCtrl, CSVExportViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Takes no application controller, unlike the public constructor.
        /// </summary>
        protected ExportReactionsAppCmd(CSVExportViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// The chosen separator; null when none is chosen.
        /// </summary>
        protected string Delimiter
        {
            get
            {
                // The order of the checks sets precedence: if tab and comma were both checked, tab
                // wins.
                if (_viewModel.IsTabSeparatorChecked) return "\t";
                if (_viewModel.IsSemicolonSeparatorChecked) return ";";
                if (_viewModel.IsCommaSeparatorChecked) return ",";
                // An empty OtherSeparatorChar makes CanExecute false through its IsNullOrEmpty
                // check.
                return _viewModel.IsOtherSeparatorChecked ? _viewModel.OtherSeparatorChar : null;
            }
        }

        public override void Execute(object parameter)
        {
            try
            {
                CheckCanExecute(parameter);
                if (!_viewModel.DoReactionDefinitionsExist)
                {
                    _applicationController.ShowWarningMessageDialog(ModuleTexts.GetText("NoReactions", "The project holds no reactions to export."), false);
                    return;
                }
                // Yes is the default button; answering No cancels without exporting or changing
                // any state.
                if (!_viewModel.ExportFilenameValidated && File.Exists(_viewModel.ExportFilename)
                    && MessageBox.Show(ModuleTexts.GetText("OverwriteFile", "'${FILE}' already exists. Do you want to replace the existing file?").Replace("${FILE}", _viewModel.ExportFilename),
                        ApplicationInfo.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes) == MessageBoxResult.No)
                {
                    return;
                }
                // Set before the refresh so that any re-query of CanExecute during the export
                // returns false.
                _inProgress = true;
                _viewModel.RefreshDependencyProperty("ExportReactionsApplicationCommand");
                // Settings are saved before exporting, so they persist even when the export
                // throws.
                _viewModel.ReactionExportFilter.SaveSettings();
                CSVExportWriter writer = CreateExportWriter();
                writer.Delimiter = Delimiter;
                writer.HasHeaders = _viewModel.IsFileHasHeadersChecked;
                writer.HasPlateInfos = _viewModel.IsFileHasPlateInfosChecked;
                writer.IsSingleReactionColumn = _viewModel.IsSingleReactionColumnChecked;
                // The filter's Export writes through this ExportWriter, so the writer must be
                // assigned first.
                _viewModel.ReactionExportFilter.ExportWriter = writer;
                _viewModel.ReactionExportFilter.Export();
                // Reached only when Export returns normally; after an exception the dialog stays
                // open.
                _viewModel.Close();
            }
            catch (IOException)
            {
                // An IOException gets this warning; any other exception goes to the error dialog
                // with the exception itself.
                _applicationController.ShowWarningMessageDialog(ModuleTexts.GetText("DiskFullMessage", "Unable to save at the given target. Please make sure you have the propper permissions and the disk is not full."), false);
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
            finally
            {
                _inProgress = false;
            }
        }

        /// <summary>
        /// A separator and a file of the allowed extension in an existing folder are needed.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            try
            {
                // The extension check ignores case, so "out.CSV" passes against ".csv". An illegal
                // or null path makes the Path calls throw, and the catch turns that into false.
                return !_inProgress && !string.IsNullOrEmpty(Delimiter)
                    && string.Equals(Path.GetExtension(_viewModel.ExportFilename), GetAllowedExtension(), StringComparison.OrdinalIgnoreCase)
                    && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(_viewModel.ExportFilename)));
            }
            catch (Exception)
            {
                // Not a valid path.
                return false;
            }
        }

        protected virtual CSVExportWriter CreateExportWriter()
        {
            // Uses the chosen filename and encoding; subclasses may return another writer.
            return new CSVExportWriter(_viewModel.ExportFilename, _viewModel.SelectedEncoding);
        }

        protected virtual string GetAllowedExtension()
        {
            return ".csv";
        }
    }
}
