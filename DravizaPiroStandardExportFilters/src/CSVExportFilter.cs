/*
 * Offers a reaction export to the application through a MEF export of IExportFilter, and keeps the
 * dialog's choices between uses. ShowDialog fetches the view model from the composition container,
 * links it back to this filter, fills it from the registry and shows it. SaveSettings writes the
 * choices as strings under the current user's branding root plus SettingsPath, and LoadSettings
 * parses them back. Both settings methods do nothing while _viewModel is null, which it stays
 * until ShowDialog gets past its Itest-mode check.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel;
using Microsoft.Win32;

namespace Draviza.Piro.StandardExportFilters.TextExportFilter
{
    /// <summary>
    /// Exports the project's reactions as a separated text file, with the settings chosen in its
    /// dialog (<see cref="CSVExportViewModel"/>), which are kept in the registry between uses.
    /// </summary>
    [Export(typeof(IExportFilter))]
    public class CSVExportFilter : ReactionExportFilterBase
    {
        private const string SettingsPath = @"\Settings\StandardExportFilters\CSVExportFilter";
        private static readonly ModuleTextsCache ModuleTexts = new ModuleTextsCache("Piro", "CSVExportFilter");
        protected CSVExportViewModel _viewModel;

        [ImportingConstructor]
        public CSVExportFilter(IApplicationController appController)
        {
            _applicationController = appController;
        }

        public override IReactionExportWriter ExportWriter { get; set; }

        public override string FilterName
        {
            get { return ModuleTexts.GetText("File.ReactionExport.CSVExport", "CSV export"); }
        }

        public override string ImageSource
        {
            // AbsolutePath drops the pack scheme and authority and returns only the path, starting
            // at the slash after the commas.
            get { return new Uri("pack://application:,,,/Draviza.Piro.StandardExportFilters;component/Icons/CSV_16x16.png", UriKind.RelativeOrAbsolute).AbsolutePath; }
        }

        public override ExportFilterType FilterType
        {
            get { return ExportFilterType.ReactionExport; }
        }

        /// <summary>
        /// With all reaction columns the file is a matrix of samples and reaction definitions.
        /// </summary>
        public override bool ShouldExportReactionMatrix
        {
            get { return true; }
        }

        public override void ShowDialog(object owner)
        {
            ApplicationContext context = ApplicationContext.Context();
            // In Itest mode neither a dialog nor a view model is created.
            if (context.ItestMode)
            {
                return;
            }
            _viewModel = context.CompositionContainer.GetExportedValue<CSVExportViewModel>();
            _viewModel.ReactionExportFilter = this;
            LoadSettings();
            _viewModel.ShowDialog(owner);
        }

        public override void SaveSettings()
        {
            if (_viewModel == null)
            {
                return;
            }
            // CreateSubKey opens the key, or creates it on the first save.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(Branding.RegistryRoot + SettingsPath);
            // The first checked of Tab, Comma and Other is stored. With none of them checked, the
            // stored name is Semicolon.
            key.SetValue("Separator", _viewModel.IsTabSeparatorChecked ? "Tab" : _viewModel.IsCommaSeparatorChecked ? "Comma" : _viewModel.IsOtherSeparatorChecked ? "Other" : "Semicolon");
            key.SetValue("OtherSeparatorChar", _viewModel.OtherSeparatorChar);
            // Encodings are stored by code page number as text, for example 65001 for UTF-8.
            key.SetValue("Encoding", _viewModel.SelectedEncoding.CodePage.ToString());
            // Booleans are stored as True or False, the text that bool.Parse reads back in
            // LoadSettings.
            key.SetValue("Headers", _viewModel.IsFileHasHeadersChecked.ToString());
            key.SetValue("PlateInfos", _viewModel.IsFileHasPlateInfosChecked.ToString());
            key.SetValue("SingleReactionColumn", _viewModel.IsSingleReactionColumnChecked.ToString());
            try
            {
                // GetFullPath resolves a relative name against the current directory, so the
                // stored folder is absolute.
                key.SetValue("ExportFolder", Path.GetDirectoryName(Path.GetFullPath(_viewModel.ExportFilename)));
            }
            catch (Exception)
            {
                // No file name, or not a valid path: the folder kept stays.
            }
        }

        public override void LoadSettings()
        {
            // OpenSubKey gives null before the first save, and the view model then keeps its own
            // defaults.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(Branding.RegistryRoot + SettingsPath);
            if (_viewModel == null || key == null)
            {
                return;
            }
            // A stored name other than the four leaves all four separator options unchecked.
            string separator = (string)key.GetValue("Separator", "Semicolon");
            _viewModel.IsTabSeparatorChecked = separator == "Tab";
            _viewModel.IsCommaSeparatorChecked = separator == "Comma";
            _viewModel.IsOtherSeparatorChecked = separator == "Other";
            _viewModel.IsSemicolonSeparatorChecked = separator == "Semicolon";
            _viewModel.OtherSeparatorChar = (string)key.GetValue("OtherSeparatorChar", _viewModel.OtherSeparatorChar);
            // A missing value falls back to the view model's current setting in the stored format,
            // so a key without it changes nothing. Malformed text makes int.Parse or bool.Parse
            // throw.
            _viewModel.SelectedEncoding = Encoding.GetEncoding(int.Parse((string)key.GetValue("Encoding", _viewModel.SelectedEncoding.CodePage.ToString())));
            _viewModel.IsFileHasHeadersChecked = bool.Parse((string)key.GetValue("Headers", _viewModel.IsFileHasHeadersChecked.ToString()));
            _viewModel.IsFileHasPlateInfosChecked = bool.Parse((string)key.GetValue("PlateInfos", _viewModel.IsFileHasPlateInfosChecked.ToString()));
            bool singleReactionColumn = bool.Parse((string)key.GetValue("SingleReactionColumn", _viewModel.IsSingleReactionColumnChecked.ToString()));
            _viewModel.IsSingleReactionColumnChecked = singleReactionColumn;
            // The two column options are set as opposites, so exactly one of them is checked.
            _viewModel.IsAllReactionColumnsChecked = !singleReactionColumn;
        }
    }
}
