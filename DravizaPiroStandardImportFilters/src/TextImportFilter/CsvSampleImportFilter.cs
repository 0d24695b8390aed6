/*
 * Acts as the built-in CSV sample import filter, exported through MEF as an IImportFilter and
 * built with the application controller. ShowDialog resolves a CSVSampleImportViewModel from the
 * application's composition container, links it back to this filter, restores the last-used
 * options from the current user's registry, adjusts one option for password-protected projects and
 * then opens the dialog. SaveSettings writes the same view-model options back under the same
 * registry key. Both settings methods act only once ShowDialog has set _viewModel, so ShowDialog
 * must run before either has any effect.
 */
namespace Draviza.Piro.StandardImportFilters.TextImportFilter
{
    using System;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using Draviza.Common.Texts;
    using Draviza.Piro.Domain;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.AppController.ImportFilters;
    using Draviza.Piro.AppController.ImportFilters.Interfaces;
    using Draviza.Piro.AppController.Services;
    using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

    using Microsoft.Win32;
    using Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel;

    /// <summary>
    /// CSV sample import filter that allows to read multiple samples from a text file into iTest.
    /// </summary>
    [Export(typeof(IImportFilter))]
    public class CsvSampleImportFilter : SampleImportFilterBase
    {
        /// <summary>
        /// Backing field of ImportReader; it holds null whenever the assigned reader does not
        /// implement ITextImportReader.
        /// </summary>
        protected ITextImportReader _textImportReader;
        /// <summary>
        /// Set by ShowDialog and shared with LoadSettings and SaveSettings, which both do nothing
        /// while it is null.
        /// </summary>
        protected CSVSampleImportViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvSampleImportFilter"/> class.
        /// </summary>
        /// <param name="appController">Application controller.</param>
        [ImportingConstructor]
        public CsvSampleImportFilter(IApplicationController appController)
        {
            // Kept for ShowDialog, which asks it for the current project to decide whether the
            // insert-groups option may stay on.
            _applicationController = appController;
        }

        /// <summary>
        /// Samples import reader.
        /// </summary>
        /// <value>CSV reader.</value>
#pragma warning disable CA2235 // Mark all non-serializable fields
        public override ISampleImportReader ImportReader
#pragma warning restore CA2235 // Mark all non-serializable fields
        {
            get
            {
                return _textImportReader;
            }
            set
            {
                // The as cast stores null instead of throwing for a reader of another type, so the
                // getter then returns null.
                _textImportReader = value as ITextImportReader;
            }
        }

        /// <summary>
        /// Gets the name of the filter.
        /// </summary>
        /// <value>Filter name.</value>
        public override string FilterName
        {
            get
            {
                // A new text cache is built on every read; the name comes from the
                // CSVImportViewModel texts under the CSVImport key.
                ModuleTextsCache moduleTextsCacheMessages = new ModuleTextsCache("Piro", "CSVImportViewModel");
                return moduleTextsCacheMessages.GetText("CSVImport", "CSV import");
            }
        }

        /// <summary>
        /// Gets the shortcut of the filter.
        /// </summary>
        /// <value>Filter shortcut.</value>
        public override string FilterShortcut
        {
            get
            {
                return "Ctrl+I,C";
            }
        }

        /// <summary>
        /// Gets the import filter type.
        /// </summary>
        /// <value>Import filter type.</value>
        public override ImportFilterType FilterType
        {
            get
            {
                return ImportFilterType.BuiltIn;
            }
        }

        /// <summary>
        /// Gets the import filter image source.
        /// </summary>
        /// <value>Import filter image source.</value>
        public override string ImageSource
        {
            // Only the path part of the pack URI is returned, starting at /StandardImportFilters,
            // without the scheme and authority.
            get
            {
                // Making a solution relative path in order to run unit tests
                return new Uri("pack://application:,,,/StandardImportFilters;component/TextImportFilter/Icons/csv_icon.png", UriKind.RelativeOrAbsolute).AbsolutePath;
            }
        }

        /// <summary>
        /// Shows dialog.
        /// </summary>
        /// <param name="owner">Owner window.</param>
        public override void ShowDialog(object owner)
        {
            ApplicationContext applicationContext = ApplicationContext.Context();
            // In ItestMode no dialog is shown and _viewModel is left as it was, so on a first call
            // the settings methods stay no-ops.
            if (applicationContext.ItestMode)
            {
                return;
            }
            // Resolved from the container on every call, replacing any earlier view-model
            // reference held by this filter.
            _viewModel = applicationContext.CompositionContainer.GetExportedValue<CSVSampleImportViewModel>();
            // Gives the view model a way back to this filter, including its ImportReader.
            _viewModel.SampleImportFilter = this;

            // Runs before the password check so that check sees the restored values and can
            // override them.
            LoadSettings();

            if (_applicationController.GetCurrentProject() != null)
            {
                if (_applicationController.GetCurrentProject().IsPasswordProtected)
                {
                    // For a password-protected project a saved insert-groups choice is switched to
                    // read-groups; other saved group choices are left as loaded.
                    if (_viewModel.IsInsertSampleGroupsFromFileChecked)
                    {
                        _viewModel.IsInsertSampleGroupsFromFileChecked = false;
                        _viewModel.IsReadSampleGroupsFromFileChecked = true;
                    }
                }
            }

            // The dialog result is not passed on; this method returns nothing.
            _viewModel.ShowDialog(owner);          
        }

        /// <summary>
        /// Saves ui settings.
        /// </summary>
        public override void SaveSettings()
        {
            // When the dialog was never opened there is nothing to save and the registry is left
            // untouched.
            if(_viewModel != null)
            {     
                ModuleTextsCache moduleTextsCacheMessages = new ModuleTextsCache("Piro", "CSVImportViewModel");

                // CreateSubKey opens the key for writing, creating it under the branding's
                // registry root if it does not exist yet.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\CSVImportFilter");

                // The encoding is stored by code page number as a DWORD; LoadSettings casts it
                // back to int and rebuilds the encoding from it.
                key.SetValue("SelectedEncoding", _viewModel.SelectedEncoding.CodePage, RegistryValueKind.DWord);
                // With RegistryValueKind.DWord the boolean is converted to a number, so true is
                // stored as 1 and false as 0, matching the zero check in LoadSettings.
                key.SetValue("IsTabSeparatorChecked", _viewModel.IsTabSeparatorChecked, RegistryValueKind.DWord);
                key.SetValue("IsSemicolonSeparatorChecked", _viewModel.IsSemicolonSeparatorChecked, RegistryValueKind.DWord);
                key.SetValue("IsCommaSeparatorChecked", _viewModel.IsCommaSeparatorChecked, RegistryValueKind.DWord);
                key.SetValue("IsOtherSeparatorChecked", _viewModel.IsOtherSeparatorChecked, RegistryValueKind.DWord);
                key.SetValue("IsLimitImportCountChecked", _viewModel.IsLimitImportCountChecked, RegistryValueKind.DWord);
                key.SetValue("IsImportSampleNameChecked", _viewModel.IsImportSampleNameChecked, RegistryValueKind.DWord);
                key.SetValue("IsImportConcentrationChecked", _viewModel.IsImportConcentrationChecked, RegistryValueKind.DWord);
                key.SetValue("IsCreateNewGroupChecked", _viewModel.IsCreateNewGroupChecked, RegistryValueKind.DWord);
                key.SetValue("IsAddSamplesToGroupChecked", _viewModel.IsAddSamplesToGroupChecked, RegistryValueKind.DWord);
                key.SetValue("IsReadSampleGroupsFromFileChecked", _viewModel.IsReadSampleGroupsFromFileChecked, RegistryValueKind.DWord);
                key.SetValue("IsInsertSampleGroupsFromFileChecked", _viewModel.IsInsertSampleGroupsFromFileChecked, RegistryValueKind.DWord);
                key.SetValue("IsFileHasHeadersChecked", _viewModel.IsFileHasHeadersChecked, RegistryValueKind.DWord);
                key.SetValue("IsAutoarrangeSamplesChecked", _viewModel.IsAutoarrangeSamplesChecked, RegistryValueKind.DWord);
                key.SetValue("IsReadPositionsFromFileChecked", _viewModel.IsReadPositionsFromFileChecked, RegistryValueKind.DWord);

                // Text fields are stored as strings exactly as typed, without checking them as
                // numbers or column names.
                key.SetValue("OtherSeparatorChar", _viewModel.OtherSeparatorChar, RegistryValueKind.String);
                key.SetValue("StartImportingFromRow", _viewModel.StartImportingFromRow, RegistryValueKind.String);
                key.SetValue("LimitImportCount", _viewModel.LimitImportCount, RegistryValueKind.String);
                key.SetValue("SampleNameColumn", _viewModel.SampleNameColumn, RegistryValueKind.String);
                key.SetValue("SampleIdColumn", _viewModel.SampleIdColumn, RegistryValueKind.String);
                key.SetValue("SampleConcentrationColumn", _viewModel.SampleConcentrationColumn, RegistryValueKind.String);
                key.SetValue("ReadSamplesFromFileTextBox", _viewModel.ReadSamplesFromFileTextBox, RegistryValueKind.String);
                // The localized placeholder entry is saved as an empty string, so the stored value
                // does not depend on the UI language; LoadSettings accepts the empty string when
                // restoring.
                if (_viewModel.PositionsFromFilePlate == moduleTextsCacheMessages.GetText("PlateFromImportFile", "Plate from import file"))
                {
                    key.SetValue("PositionsFromFilePlate", "", RegistryValueKind.String);
                }
                else
                {
                    key.SetValue("PositionsFromFilePlate", _viewModel.PositionsFromFilePlate, RegistryValueKind.String);
                }
                key.SetValue("StartSamplesAtPosition", _viewModel.StartSamplesAtPosition, RegistryValueKind.String);

                // Only the folder of the import file is kept; for example C:\Data\run1.csv stores
                // C:\Data.
                key.SetValue("ImportFolder", (new FileInfo(_viewModel.ImportFilename)).DirectoryName, RegistryValueKind.String);

                key.SetValue("ImportRowsTextBox", _viewModel.ImportRowsTextBox, RegistryValueKind.String);
                key.SetValue("IsStartAtRowChecked", _viewModel.IsStartAtRowChecked, RegistryValueKind.DWord);
                key.SetValue("IsImportRowsChecked", _viewModel.IsImportRowsChecked, RegistryValueKind.DWord);

                // Unlike the other flags this one is stored as text ("True" or "False"), which
                // LoadSettings reads back with bool.Parse.
                key.SetValue("IsAllGroupsInOneColumnChecked", _viewModel.IsAllGroupsInOneColumnsChecked.ToString(), RegistryValueKind.String);
                // A null or empty group column is written as an empty string rather than passed on
                // as null.
                key.SetValue("SampleGroupColumnNumber", !String.IsNullOrEmpty(_viewModel.SampleGroupColumn) ? _viewModel.SampleGroupColumn : "", RegistryValueKind.String);
                key.SetValue("SampleGroupSeparatorCharacter", _viewModel.SampleGroupSeparatorCharacter, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Loads ui settings.
        /// </summary>
        public override void LoadSettings()
        {
            // Does nothing until ShowDialog has provided a view model.
            if (_viewModel != null)
            {             
                // OpenSubKey opens read-only and gives null when the key does not exist yet, as on
                // first use, so every view-model default stays in place.
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\CSVImportFilter");

                if (key != null)
                {
                    // Each read passes the current view-model value as the default, so a missing
                    // value leaves the option unchanged; the stored value is turned into text,
                    // parsed with NumberStyles.None and any non-zero number means true, e.g. DWORD
                    // 1 gives "1", then 1, then true.
                    _viewModel.IsTabSeparatorChecked = Int32.Parse(key.GetValue("IsTabSeparatorChecked", _viewModel.IsTabSeparatorChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;

                    // The separators are read as a cascade in the order tab, semicolon, comma,
                    // other: once one is found checked, the later ones are not read. For example,
                    // stored tab 0 and semicolon 1 sets semicolon on, and comma and other keep
                    // their current view-model values.
                    if (_viewModel.IsTabSeparatorChecked == false)
                    {
                        _viewModel.IsSemicolonSeparatorChecked = Int32.Parse(key.GetValue("IsSemicolonSeparatorChecked", _viewModel.IsSemicolonSeparatorChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;
                        if (_viewModel.IsSemicolonSeparatorChecked == false)
                        {
                            _viewModel.IsCommaSeparatorChecked = Int32.Parse(key.GetValue("IsCommaSeparatorChecked", _viewModel.IsCommaSeparatorChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;
                            if (_viewModel.IsCommaSeparatorChecked == false)
                            {
                                _viewModel.IsOtherSeparatorChecked = Int32.Parse(key.GetValue("IsOtherSeparatorChecked", _viewModel.IsOtherSeparatorChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;
                            }
                        }
                    }
                    // The custom separator is restored whichever separator option ended up
                    // checked.
                    _viewModel.OtherSeparatorChar = key.GetValue("OtherSeparatorChar", _viewModel.OtherSeparatorChar).ToString();

                    // The cast requires a numeric DWORD value, as written by SaveSettings; the
                    // code page is then turned back into an Encoding.
                    _viewModel.SelectedEncoding = Encoding.GetEncoding((int)key.GetValue("SelectedEncoding", _viewModel.SelectedEncoding.CodePage));

                    // From here on each flag is restored on its own, with no cascade, using the
                    // same zero/non-zero rule.
                    _viewModel.IsLimitImportCountChecked = Int32.Parse(key.GetValue("IsLimitImportCountChecked", _viewModel.IsLimitImportCountChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsImportSampleNameChecked = Int32.Parse(key.GetValue("IsImportSampleNameChecked", _viewModel.IsImportSampleNameChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsImportConcentrationChecked = Int32.Parse(key.GetValue("IsImportConcentrationChecked", _viewModel.IsImportConcentrationChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;

                    _viewModel.IsCreateNewGroupChecked = Int32.Parse(key.GetValue("IsCreateNewGroupChecked", _viewModel.IsCreateNewGroupChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsAddSamplesToGroupChecked = Int32.Parse(key.GetValue("IsAddSamplesToGroupChecked", _viewModel.IsAddSamplesToGroupChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsReadSampleGroupsFromFileChecked = Int32.Parse(key.GetValue("IsReadSampleGroupsFromFileChecked", _viewModel.IsReadSampleGroupsFromFileChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsInsertSampleGroupsFromFileChecked = Int32.Parse(key.GetValue("IsInsertSampleGroupsFromFileChecked", _viewModel.IsInsertSampleGroupsFromFileChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsFileHasHeadersChecked = Int32.Parse(key.GetValue("IsFileHasHeadersChecked", _viewModel.IsFileHasHeadersChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsAutoarrangeSamplesChecked = Int32.Parse(key.GetValue("IsAutoarrangeSamplesChecked", _viewModel.IsAutoarrangeSamplesChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;

                    _viewModel.IsReadPositionsFromFileChecked = Int32.Parse(key.GetValue("IsReadPositionsFromFileChecked", _viewModel.IsReadPositionsFromFileChecked ? 1 : 0 ).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.StartImportingFromRow = key.GetValue("StartImportingFromRow", _viewModel.StartImportingFromRow).ToString();
                    _viewModel.LimitImportCount = key.GetValue("LimitImportCount", _viewModel.LimitImportCount).ToString();
                    _viewModel.SampleNameColumn = key.GetValue("SampleNameColumn", _viewModel.SampleNameColumn).ToString();
                    _viewModel.SampleIdColumn = key.GetValue("SampleIdColumn", _viewModel.SampleIdColumn).ToString();
                    _viewModel.SampleConcentrationColumn = key.GetValue("SampleConcentrationColumn", _viewModel.SampleConcentrationColumn).ToString();
                    _viewModel.ReadSamplesFromFileTextBox = key.GetValue("ReadSamplesFromFileTextBox", _viewModel.ReadSamplesFromFileTextBox).ToString();

                    // Read as text first so it can be checked against the plates the view model
                    // currently offers.
                    string positionsFromFilePlate = key.GetValue("PositionsFromFilePlate", _viewModel.PositionsFromFilePlate).ToString();

                    // A stored plate is applied only if it is still in the offered list or is
                    // empty (the saved form of the placeholder); otherwise the current selection
                    // stays.
                    if (_viewModel.PositionsFromFilePlates.Contains(positionsFromFilePlate) || positionsFromFilePlate == "")
                    {
                        _viewModel.PositionsFromFilePlate = positionsFromFilePlate;
                    }
                    _viewModel.StartSamplesAtPosition = key.GetValue("StartSamplesAtPosition", _viewModel.StartSamplesAtPosition).ToString();

                    _viewModel.ImportRowsTextBox = key.GetValue("ImportRowsTextBox", _viewModel.ImportRowsTextBox).ToString();
                    _viewModel.IsStartAtRowChecked = Int32.Parse(key.GetValue("IsStartAtRowChecked", _viewModel.IsStartAtRowChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;
                    _viewModel.IsImportRowsChecked = Int32.Parse(key.GetValue("IsImportRowsChecked", _viewModel.IsImportRowsChecked ? 1 : 0).ToString(), NumberStyles.None) == 0 ? false : true;
                    
                    // Unlike the other values, these three fall back to fixed defaults (false,
                    // empty column, a single space) instead of the current view-model values when
                    // missing.
                    _viewModel.IsAllGroupsInOneColumnsChecked = (bool.Parse(key.GetValue("IsAllGroupsInOneColumnChecked", "false").ToString()));
                    _viewModel.SampleGroupColumn = key.GetValue("SampleGroupColumnNumber", "").ToString();
                    _viewModel.SampleGroupSeparatorCharacter = key.GetValue("SampleGroupSeparatorCharacter", " ").ToString();
                }
            }
        }
    }
}
