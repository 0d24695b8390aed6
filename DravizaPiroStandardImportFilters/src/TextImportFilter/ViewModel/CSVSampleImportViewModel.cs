/*
 * Configures and previews the import of samples from a delimited text file into the current
 * project, acting as the view model of a modal dialog. The user chooses a file, encoding,
 * separator, the 1-based columns for well, name, id, concentration and plate id, a row selection,
 * a sample-group mode and a positioning mode. Nearly every setter stores the new value and calls
 * DoPreview. DoPreview reconfigures the CsvImportReader held by SampleImportFilter, reads the
 * samples, builds the preview rows and records problems as tokens in _errorTokens. Mutually
 * exclusive options are kept exclusive by setters that clear their siblings, and each sibling
 * setter runs DoPreview again. SampleImportFilter must be assigned before ImportFilename names an
 * existing file, because loading the file installs a new reader into it; Error, the IDataErrorInfo
 * indexer and CanImport all read the token state that the last preview left behind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Waf.Applications;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.ImportFilters.Reader;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardImportFilters.TextImportFilter.View.Interface;
using Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel.ApplicationCommands;
using Draviza.Piro.ViewModels;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel
{
     /// <summary>
     /// Exported with a non-shared creation policy, so every import of this view model gets a new
     /// instance with its own option state and token lists.
     /// </summary>
     [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CSVSampleImportViewModel : ViewModel<ICSVImportView>, IDataErrorInfo
    {
         /// <summary>
         /// Translates error and notification tokens, the window title and the "Plate from Import
         /// File" entry; each lookup passes a fallback text, which for tokens is the token itself.
         /// </summary>
         private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "CSVImportViewModel");
         /// <summary>
         /// Source of the current project, its robot and validation engine, and the error dialog
         /// that the catch blocks in setters and getters use.
         /// </summary>
         private IApplicationController _applicationController = null;
         /// <summary>
         /// Holds the reader that every file access goes through; the ImportFilename setter
         /// replaces its ImportReader with a fresh CsvImportReader, and the other methods cast it
         /// back to CsvImportReader.
         /// </summary>
         private ISampleImportFilter _sampleImportFilter;

         /// <summary>
         /// Keys into the module texts, not display strings. AddErrorToken keeps them unique,
         /// DoPreview clears them once a file exists, and CanImport refuses while any remain.
         /// </summary>
         private List<string> _errorTokens = new List<string>();
         /// <summary>
         /// Holds at most one positioning hint at a time, because both positioning setters clear
         /// the list before adding their message key.
         /// </summary>
         private List<string> _notificationTokens = new List<string>();
         /// <summary>
         /// Result of the last successful reader.Read in DoPreview, after group-less samples were
         /// dropped; exposed read-only through SamplesToImport.
         /// </summary>
         private List<SampleImport> _samplesToImport = new List<SampleImport>();

         /// <summary>
         /// Concentrations are parsed with this fixed culture so that "1.5" always means one and a
         /// half, whatever culture the user runs under.
         /// </summary>
         private CultureInfo _enCulture = new CultureInfo("en-us");

         private string _importFilename = "";
         /// <summary>
         /// Set by the ImportFilename setter from File.Exists; DoPreview turns a false value into
         /// the FileDoesNotExist token.
         /// </summary>
         private bool _doesFileExist = false;

         /// <summary>
         /// The four separator flags are kept radio-like by their setters;
         /// SetCSVReaderSeparatorChar picks the first checked one in the order tab, comma,
         /// semicolon, other.
         /// </summary>
         private bool _isTabSeparatorChecked = false;
         private bool _isSemicolonSeparatorChecked = false;
         private bool _isCommaSeparatorChecked = false;
         private bool _isOtherSeparatorChecked = false;
         /// <summary>
         /// Only its first character is used as the delimiter, so "|x" separates on '|'.
         /// </summary>
         private string _otherSeparatorChar = "";

         private bool _isLimitImportCountChecked = false;

         /// <summary>
         /// Row selection as typed: a 1-based start row, an optional positive limit, and a comma
         /// list of rows and ranges such as "1-3, 7".
         /// </summary>
         private string _startImportingFromRow = "";
         private string _limitImportCount = "";
         private string _importRowsTextBox = "";

         private bool _isImportSampleNameChecked = false;
         private bool _isImportConcentrationChecked = false;
         private bool _isCreateNewGroupChecked = false;
         private bool _isAddSamplesToGroupChecked = false;
         private bool _isReadSampleGroupsFromFileChecked = false;
         /// <summary>
         /// Visibilities of the four sample-group grids; HandleReadSampleGroupsFromFileDGVisibility
         /// makes at most one of them Visible per call.
         /// </summary>
         private Visibility _readSampleGroupComboDataGridVisibility = Visibility.Collapsed;
         private Visibility _readSampleGroupDataGridVisibility;
         private Visibility _insertSampleGroupDataGridVisibility = Visibility.Collapsed;
         private Visibility _projectSampleGroupToGroupFromFileVisibility = Visibility.Collapsed;
         private bool _isInsertSampleGroupsFromFileChecked = false;
         private bool _isExistingSampleGroupsComboBox = false;
         private bool _isOtherSeparatorCharEnabled = false;
         private bool _isSampleGroupDataGridEnabled = false;

         private bool _isLimitImportCountTextEnabled = false;

         private bool _isStartAtRowChecked = false;
         private bool _isImportRowsChecked = false;

         private bool _isSampleNameColumTextEnabled = false;
         private bool _isSampleConcentrationColumnTextEnabled = false;
         private string _sampleNameColumn = "";
         private string _sampleIdColumn = "";

         private bool _isImportPlateIdChecked = false;
         private string _sampleConcentrationColumn = "";
         private bool _isPlateIdColumnTextEnabled = false;
         private string _plateIdColumn = "";
         private bool _isFileHasHeadersChecked = false;
         private bool _isAutoarrangeSamplesChecked = false;
         private bool _isReadPositionsFromFileChecked = false;

         /// <summary>
         /// Column and row counts taken from the reader during DoPreview; ValidateColumnNumber and
         /// ValidateRowNumber compare against them, so both reject every value while they are still
         /// zero.
         /// </summary>
         private int _readerColumnCount;
         private int _readerRowCount;
         /// <summary>
         /// Backs ReadSamplesFromFileTextBox: the 1-based column that holds each sample's well
         /// name.
         /// </summary>
         private string _sampleWellColumn = "";
         /// <summary>
         /// Empty means the plate prefix is taken from the file; otherwise it holds a "coordinate:
         /// name" entry from PositionsFromFilePlates whose coordinate replaces the file's plate.
         /// </summary>
         private string _positionsFromFilePlate = "";
         /// <summary>
         /// Selects the mode in which all group names of a sample sit in a single column, separated
         /// by _sampleGroupSeparatorCharacter.
         /// </summary>
         private bool _isAllGroupsInOneColumnsChecked;
         private string _sampleGroupColumn;
         /// <summary>
         /// Splits one group cell into several group names; a single space by default, and "" when
         /// the user typed anything other than one character.
         /// </summary>
         private string _sampleGroupSeparatorCharacter = " ";

         /// <summary>
         /// Snapshot of the project's position groups taken by ShowDialog; null before that call.
         /// </summary>
         private List<SampleGroup> _orderedContentGroups;

         /// <summary>
         /// One row per existing project group, in which the user types the column that holds
         /// membership for that group.
         /// </summary>
         private List<SampleGroupColumnItemViewModel> _sampleGroupColumnViewModels = new List<SampleGroupColumnItemViewModel>();
         /// <summary>
         /// Rows offering groups to create from the file: one per header in column mode, one per
         /// distinct name in one-column mode.
         /// </summary>
         private List<SampleGroupInsertItemViewModel> _sampleGroupInsertViewModels = new List<SampleGroupInsertItemViewModel>();
         /// <summary>
         /// One entry per cell of the file's first line, numbered from 1, filled by
         /// FillCSVColumnHeadersArray.
         /// </summary>
         private List<CSVColumnHeader> _csvColumnHeaders = new List<CSVColumnHeader>();
         /// <summary>
         /// Encoding.Default first, then each encoding the platform reports; SelectedEncoding falls
         /// back to index 0.
         /// </summary>
         private List<Encoding> _encodingTypes;
         /// <summary>
         /// Preview rows shown to the user, rebuilt from scratch by every DoPreview that gets past
         /// the file checks.
         /// </summary>
         private List<ImportedSamplesItemViewModel> _importedSampleViewModelList = new List<ImportedSamplesItemViewModel>();
         /// <summary>
         /// Distinct group names found in the group column, refreshed by
         /// ReadAllSampleGroupsInOneColumn.
         /// </summary>
         private List<string> _allSampleGroupsFromAColumnOfFile = new List<string>();

         /// <summary>
         /// The group that receives every sample in add-to-existing-group mode; DoPreview reads
         /// this field directly, not the property with its fallback.
         /// </summary>
         private SampleGroup _selectedExistingSampleGroup;
         private bool _isStartSamplesAtPositionTextBoxEnabled = false;
         private string _startSamplesAtPosition = "";
         private Encoding _selectedEncoding;
         private string _filePreviewText = "";
         /// <summary>
         /// Mapping rows for one-column mode, each pairing a project group with a name from the
         /// file; null until first computed.
         /// </summary>
         private ReadOnlyCollection<ProjectSampleGroupToNameFromFileMappingViewModel> _sampleGroupToGroupsFromOneColumnOfFileViewModels;

         /// <summary>
         /// Commands bound by the view; each is built with the controller and this view model so it
         /// can act on the current option state.
         /// </summary>
         public ICommand ImportSamplesApplicationCommand { get; set; }
         public ICommand LoadFileApplicationCommand { get; set; }
         public ICommand CloseViewApplicationCommand { get; set; }

         /// constructor

         [ImportingConstructor]
         public CSVSampleImportViewModel(ICSVImportView view, IApplicationController appCtrl)
             : base(view)
        {
            // The controller must be stored first, because the setters below call DoPreview and
            // the controller is needed as soon as a preview runs.
            _applicationController = appCtrl;
            // These defaults go through the setters; with no file chosen each DoPreview only
            // records SelectFilename, and Init overrides the comma choice with semicolon.
            IsCommaSeparatorChecked = true;
            IsCreateNewGroupChecked = true;
            IsAutoarrangeSamplesChecked = true;
            // Commands are created before Init so they exist when Init raises change notification
            // for all properties.
            ImportSamplesApplicationCommand = new ImportSamplesAppCmd(_applicationController, this);
            LoadFileApplicationCommand = new LoadFileApplicationCmd(_applicationController, this);
            CloseViewApplicationCommand = new CloseImportViewApplicationCommand(_applicationController, this);

            Init();
        }

        public void Init()
        {
            // Reports a Modified change with a FunctionalArea hint and this view model as sender
            // each time Init runs, before the project's groups are read.
            _applicationController.NotifyDataChanged(DataChangedEvents.Modified, DataChangedHint.FunctionalArea,null,null,this);  
            // Rebuilds one column row per existing project group; the list is cleared first so a
            // repeated Init does not duplicate rows.
            ReadOnlyCollection<SampleGroup> existingSampleGroups = ExistingSampleGroups;
            _sampleGroupColumnViewModels.Clear();

           foreach (var existingSampleGroup in existingSampleGroups)
            {
                SampleGroupColumnItemViewModel sampleGroupColumn = new SampleGroupColumnItemViewModel(existingSampleGroup, _applicationController,this);
                _sampleGroupColumnViewModels.Add(sampleGroupColumn);
            }

            // Encoding.Default is placed first so it becomes the default selection through the
            // SelectedEncoding getter.
            _encodingTypes = new List<Encoding>();
            _encodingTypes.Add(Encoding.Default);
            foreach (EncodingInfo info in Encoding.GetEncodings())
            {
                _encodingTypes.Add(info.GetEncoding());
            }

            // Default layout: semicolon separator (which unchecks comma), headers present, well in
            // column 1, name in 2, id in 3, concentration in 4, start at row 1.
            IsSemicolonSeparatorChecked = true;
            IsFileHasHeadersChecked = true;
            // Turning this on unchecks the auto-arrange option set in the constructor and replaces
            // the notification with the read-positions hint.
            IsReadPositionsFromFileChecked = true;
            ReadSamplesFromFileTextBox = "1";

            IsImportSampleNameChecked = true;
            SampleNameColumn = "2";
            SampleIdColumn = "3";
            IsImportConcentrationChecked = true;
            SampleConcentrationColumn = "4";
            // Empty stores the "take plate from file" choice, since the setter maps the localized
            // default text to "".
            PositionsFromFilePlate = "";

            IsStartAtRowChecked = true;
            StartImportingFromRow = "1";
            if (!IsFileHasHeadersChecked && !IsAllGroupsInOneColumnsChecked)
            {
                IsReadSampleGroupsFromFileChecked = true;
            }
            // A null property name tells WPF bindings that every property changed, so the view
            // refreshes all values set above in one pass.
            RaisePropertyChanged(null);
        }

        public void ShowDialog(object owner)
        {
            // Takes the group snapshot at open time so the list reflects the project as it is when
            // the dialog appears.
            var project = _applicationController.GetCurrentProject();
            var sampleArea = project.FindFunctionalArea<SampleArea>();

            if (sampleArea != null)
            {
                ReadOnlyCollection<PositionGroup> positonGroups = sampleArea.PositionGroups;
                _orderedContentGroups = new List<SampleGroup>();
                // The foreach declares SampleGroup as its element type, so each PositionGroup is
                // cast to SampleGroup as it is copied.
                foreach (SampleGroup sampleGroup in positonGroups)
                {
                    _orderedContentGroups.Add(sampleGroup);
                }
                // The first group becomes the default target for add-to-existing-group mode.
                if (_orderedContentGroups != null && _orderedContentGroups.Count > 0)
                {
                    _selectedExistingSampleGroup = _orderedContentGroups[0];
                }
            }
            else
            {
                // Without a sample area the list is empty rather than null, so the getters that
                // read it see no groups.
                _orderedContentGroups = new List<SampleGroup>();
            }

            // The view is opened only after the snapshot is ready, so its bindings read the fresh
            // group list.
            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Import is allowed when no error token remains and at least one of name or concentration
        /// is imported; for example, a clean preview with both boxes unchecked still yields false.
        /// </summary>
        public bool CanImport
        {
            get
            {
                if (_errorTokens.Count > 0)
                {
                    return false;
                }
                if (!_isImportSampleNameChecked && !_isImportConcentrationChecked)
                {
                    return false;
                }
                return true;
            }
        }

        public ISampleImportFilter SampleImportFilter
        {
            get { return _sampleImportFilter; }
            set { _sampleImportFilter = value; }
        }

        public string DummyKeyTranslationMethod { get { return null; } }

        /// <summary>
        /// Adding to an existing group is unavailable in one-column mode, where groups come from
        /// the file; otherwise it depends on the project having groups, and an exception is shown
        /// and treated as disabled.
        /// </summary>
        public bool IsAddSamplesToExistingGroupEnabled
        {
            get
            {
                if (IsAllGroupsInOneColumnsChecked)
                {
                    return false;
                }

                try
                {
                    return DoSampleGroupsExistInProject;
                }
                catch(Exception error)
                {
                    _applicationController.ShowErrorMessageDialog(error.Message, error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns whether the project has at least one position group. The getter has a side
        /// effect: with no groups, it switches read-from-file or add-to-group mode back to
        /// create-new-group, so merely evaluating the enabled bindings can change the mode.
        /// </summary>
        public bool DoSampleGroupsExistInProject
        {
            get
            {
                try
                {
                    var project = _applicationController.GetCurrentProject();
                    var sampleArea = project.FindFunctionalArea<SampleArea>();

                    if (sampleArea == null || sampleArea.PositionGroups.Count < 1)
                    {
                        // Setting create-new-group clears both of these modes through its own
                        // setter.
                        if (IsReadSampleGroupsFromFileChecked)
                        {
                            IsCreateNewGroupChecked = true;
                        }
                        if (IsAddSamplesToGroupChecked)
                        {
                            IsCreateNewGroupChecked = true;
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception error)
                {
                    _applicationController.ShowErrorMessageDialog(error.Message, error);
                    return false;
                }
            }
        }

        public bool IsReadSampleGroupsFromFileEnabled
        {
            get { return DoSampleGroupsExistInProject; }
        }

        /// <summary>
        /// Setting true clears the three other group modes. DoPreview runs before the siblings are
        /// cleared, and each sibling setter that changes runs DoPreview again, so the final preview
        /// reflects the new mode. Setting false leaves the siblings unchanged.
        /// </summary>
        public bool IsCreateNewGroupChecked
        {
            get { return _isCreateNewGroupChecked; }
            set
            {
                try
                {
                    if (_isCreateNewGroupChecked == value)
                    {
                        return;
                    }

                    _isCreateNewGroupChecked = value;
                    DoPreview();
                    RaisePropertyChanged("IsCreateNewGroupChecked");

                    if (_isCreateNewGroupChecked)
                    {
                        IsAddSamplesToGroupChecked = false;
                        IsReadSampleGroupsFromFileChecked = false;
                        IsInsertSampleGroupsFromFileChecked = false;
                    }
                }
                catch(Exception error)
                {
                    _applicationController.ShowErrorMessageDialog(error.Message, error);
                }
            }
        }

        /// <summary>
        /// Creating new groups is refused for password-protected projects and in one-column mode.
        /// </summary>
        public bool IsCreateNewGroupEnabled
        {
            get
            {
                var project = _applicationController.GetCurrentProject();
                if (project != null && project.IsPasswordProtected)
                    return false;
                return !IsAllGroupsInOneColumnsChecked;
            }
        }

        /// <summary>
        /// Switches between reading groups from header-matched columns and reading all group names
        /// from one column.
        /// </summary>
        public bool IsAllGroupsInOneColumnsChecked
        {
            get { return _isAllGroupsInOneColumnsChecked; }
            set
            {
                try
                {
                    if (_isAllGroupsInOneColumnsChecked == value)
                    {
                        return;
                    }
                    _isAllGroupsInOneColumnsChecked = value;

                    // When switched on with no file-group mode chosen, insert mode (new groups
                    // from the file) is picked, or read-from-file mode for a password-protected
                    // project, where inserting is disabled.
                    if (_isAllGroupsInOneColumnsChecked)
                    {
                        if (!IsReadSampleGroupsFromFileChecked && !IsInsertSampleGroupsFromFileChecked)
                        {
                            if (!_applicationController.GetCurrentProject().IsPasswordProtected)
                                IsInsertSampleGroupsFromFileChecked = true;
                            else
                                IsReadSampleGroupsFromFileChecked = true;
                        }
                        ReadAllSampleGroupsInOneColumn();
                    }
                    else if (!IsFileHasHeadersChecked && IsInsertSampleGroupsFromFileChecked)
                    {
                        // Outside one-column mode insert rows come from header names, so without
                        // headers insert mode falls back to read-from-file.
                        IsReadSampleGroupsFromFileChecked = true;
                    }

                    // The grid choice, insert rows and preview depend on the new mode, and the two
                    // enabled flags change with it, hence the refresh sequence.
                    HandleReadSampleGroupsFromFileDGVisibility();
                    FillInsertSampleGroupDataGrid();
                    DoPreview();
                    RaisePropertyChanged("IsAllGroupsInOneColumnsChecked");
                    RaisePropertyChanged("IsReadSampleGroupsFromFileEnabled");
                    RaisePropertyChanged("IsInsertSampleGroupsFromFileEnabled");
                    
                }
                catch (Exception error)
                {
                    _applicationController.ShowErrorMessageDialog(error.Message, error);
                }
            }
        }

        /// <summary>
        /// Holds one character or "". char.TryParse accepts exactly one character, so ";" is kept
        /// while "ab" or "" is stored as "", which the indexer then reports as
        /// InvalidSampleGroupDelimiter.
        /// </summary>
        public string SampleGroupSeparatorCharacter
        {
            get { return _sampleGroupSeparatorCharacter; }
            set
            {
                try
                {
                    if (_sampleGroupSeparatorCharacter == value)
                    {
                        return;
                    }
                    char result;
                    bool parsed = char.TryParse(value, out result);
                    if (!parsed)
                    {
                        _sampleGroupSeparatorCharacter = "";
                    }
                    else
                    {
                        _sampleGroupSeparatorCharacter = value;
                    }
                    RaisePropertyChanged("SampleGroupSeparatorCharacter");
                    // Group names are re-split with the new delimiter before previewing, so the
                    // mapping rows and the preview agree.
                    ReadAllSampleGroupsInOneColumn();
                    DoPreview();
                }
                catch (Exception error)
                {
                    _applicationController.ShowErrorMessageDialog(error.Message, error);
                }
            }
        }

        /// <summary>
        /// The 1-based column holding all group names in one-column mode, kept as text; a
        /// non-integer value yields no names.
        /// </summary>
        public string SampleGroupColumn
        {
            get { return _sampleGroupColumn; }
            set
            {
                if (_sampleGroupColumn == value)
                {
                    return;
                }

                _sampleGroupColumn = value;

                // The file-dependent lists are rebuilt only once a file has been named, since
                // reading needs ImportFilename.
                if (!string.IsNullOrEmpty(ImportFilename))
                {
                    FillInsertSampleGroupDataGrid();
                    ReadAllSampleGroupsInOneColumn();

                }

                DoPreview();
                RaisePropertyChanged("SampleGroupColumn");
            }
        }

        /// <summary>
        /// In insert mode no existing groups are offered, because the groups come from the file;
        /// before ShowDialog the list is empty.
        /// </summary>
        public ReadOnlyCollection<SampleGroup> OrderedSampleGroups
        {
            get
            {
                if (IsInsertSampleGroupsFromFileChecked)
                {
                    return new List<SampleGroup>().AsReadOnly();
                }
                if (_orderedContentGroups == null)
                {
                    return new List<SampleGroup>().AsReadOnly();
                }

                return _orderedContentGroups.AsReadOnly();
            }
        }

        /// <summary>
        /// The encodings offered for reading the file, in the order Init built them.
        /// </summary>
        public ReadOnlyCollection<Encoding> EncodingTypes
        {
            get { return _encodingTypes.AsReadOnly(); }
        }

        public Encoding SelectedEncoding
        {
            // Falls back to the first list entry, Encoding.Default, until the user chooses one.
            get { if(_selectedEncoding == null) return _encodingTypes[0]; return _selectedEncoding; }
            set
            {
                if (_selectedEncoding == value) { return; }
                _selectedEncoding = value;
                RaisePropertyChanged("SelectedEncoding");
                // The filename setter ignores an unchanged value, so it is blanked and restored to
                // force a reload of the file with the new encoding.
                var importFilename = ImportFilename;
                ImportFilename = "";
                ImportFilename = importFilename;
            }
        }

        public string WindowTitle { get { return _moduleTexts.GetText("importFilter", "Sample Import Filter"); } }

        /// <summary>
        /// Loading a file drives the whole dialog: it installs the reader, fills the raw preview,
        /// builds headers, auto-maps groups and runs DoPreview.
        /// </summary>
        public string ImportFilename
         {
             get
             {
                 return _importFilename;
             }
             set
             {
                 // Re-entering the same name does nothing; SelectedEncoding relies on this by
                 // blanking the name first.
                 if (_importFilename == value)
                 {
                     return;
                 }
                 _importFilename = value;
                 // Raised before loading, so the text box shows the name even when loading fails.
                 RaisePropertyChanged("ImportFilename");

                 try
                 {
                     if (System.IO.File.Exists(_importFilename))
                     {
                         // A new reader per file and encoding; it replaces the filter's reader, so
                         // SampleImportFilter must be set before this point.
                         var csvReader = new CsvImportReader(_importFilename, SelectedEncoding);
                        _sampleImportFilter.ImportReader = csvReader;
                         var rawData = csvReader.ReadRawData();
                      
                         // The raw lines are joined with "\n" for the read-only file view,
                         // independent of separator and header settings.
                         FileViewText = string.Join("\n", rawData);
                         _doesFileExist = true;
                         // Headers must be built before auto-mapping, since
                         // HandleFileGroupsFromColumnHeader matches group names against them.
                         FillCSVColumnHeadersArray();
                         HandleFileGroupsFromColumnHeader();

                         // Group rows depend on the file content, so they are rebuilt for
                         // whichever file-group mode is active.
                         if (IsAllGroupsInOneColumnsChecked)
                         {
                             ReadAllSampleGroupsInOneColumn();
                             FillInsertSampleGroupDataGrid();
                         }
                         else if (IsInsertSampleGroupsFromFileChecked)
                         {
                             FillInsertSampleGroupDataGrid();
                         }

                         DoPreview();
                     }
                     else
                     {
                         // A missing file swaps the generic SelectFilename hint for
                         // FileDoesNotExist; no preview runs, so earlier preview rows stay.
                         _doesFileExist = false;
                         AddErrorToken("FileDoesNotExist");
                         RemoveErrorToken("SelectFilename");
                         RaisePropertyChanged("Error");
                     }
                 }
                 catch (IOException)
                 {
                     // Only I/O failures are turned into a token here; other exceptions propagate
                     // to the binding that set the name.
                     AddErrorToken("CanNotOpenFile");
                     RemoveErrorToken("SelectFilename");
                     RaisePropertyChanged("Error");
                 }
             }
         }

        /// <summary>
        /// Does nothing outside one-column mode, which is why setters call it unconditionally.
        /// Otherwise it re-reads the distinct names, rebuilds mapping and insert rows and notifies
        /// both grids.
        /// </summary>
        private void ReadAllSampleGroupsInOneColumn()
        {
            if (IsAllGroupsInOneColumnsChecked)
            {
                _allSampleGroupsFromAColumnOfFile = GetAllSampleGroupsFromColumn().ToList();
                _sampleGroupToGroupsFromOneColumnOfFileViewModels = GetProjectSampleGroupsToSampleGroupsFromFileViewModels();
                FillInsertSampleGroupDataGrid();
                this.RaisePropertyChanged("ProjectSampleGroupFileNameViewModels");
                this.RaisePropertyChanged("InsertSampleGroupsForDataGrid");
            }
        }

        /// <summary>
        /// Builds one mapping row per existing project group, preselecting the file name that
        /// matches the group's display name ignoring case; for example, group "Controls" picks
        /// "controls" from the file.
        /// </summary>
        private ReadOnlyCollection<ProjectSampleGroupToNameFromFileMappingViewModel> GetProjectSampleGroupsToSampleGroupsFromFileViewModels()
        {
            ReadOnlyCollection<SampleGroup> existingSampleGroups = ExistingSampleGroups;
            List<ProjectSampleGroupToNameFromFileMappingViewModel> vms = new List<ProjectSampleGroupToNameFromFileMappingViewModel>();
            // With no names read from the file, no mapping rows are produced, even when the
            // project has groups.
            if (_allSampleGroupsFromAColumnOfFile.Count == 0)
            {
                return vms.AsReadOnly();
            }

            foreach (SampleGroup existingSampleGroup in existingSampleGroups)
            {
                // The first case-insensitive match is taken; a group with no match gets an empty
                // selection.
                string sampleGroupNameFromList = _allSampleGroupsFromAColumnOfFile.Where(n => n.ToLower() == existingSampleGroup.DisplayName.ToLower()).FirstOrDefault();
                if (sampleGroupNameFromList == null)
                {
                    sampleGroupNameFromList = string.Empty;
                }
                vms.Add(new ProjectSampleGroupToNameFromFileMappingViewModel(existingSampleGroup, sampleGroupNameFromList, this));
            }

            return vms.AsReadOnly();
        }

        /// <summary>
        /// Rebuilds the insert rows for the current mode and, in one-column mode, also recomputes
        /// the mapping rows.
        /// </summary>
        private void FillInsertSampleGroupDataGrid()
        {
            // Names of checked rows are captured before clearing, so re-reading after a separator
            // or column change keeps the user's ticks.
            List<string> insertCheckedItemSampleGroupNames = _sampleGroupInsertViewModels.Where(vm => vm.InsertChecked).Select(vm => vm.SampleGroupName).ToList();
            _sampleGroupInsertViewModels.Clear();

            // In one-column mode rows use column 0, because group membership comes from the names
            // in the group column, not from a column per group.
            if (IsAllGroupsInOneColumnsChecked)
            {
                var sampleGroupNameList = GetAllSampleGroupsFromColumn();
                foreach (string sampleGroupName in sampleGroupNameList)
                {
                    // Checks are restored by exact name, so a renamed group in the file starts
                    // unchecked.
                    SampleGroupInsertItemViewModel sampleGroupInsertItem = new SampleGroupInsertItemViewModel(0, sampleGroupName, _applicationController, this);
                    _sampleGroupInsertViewModels.Add(sampleGroupInsertItem);
                    if (insertCheckedItemSampleGroupNames.Contains(sampleGroupName))
                    {
                        sampleGroupInsertItem.InsertChecked = true;
                    }
                }

                insertCheckedItemSampleGroupNames.Clear();
                _sampleGroupToGroupsFromOneColumnOfFileViewModels = GetProjectSampleGroupsToSampleGroupsFromFileViewModels();
                
            }
            else
            {
                // In column mode each header becomes a candidate group with its 1-based column id;
                // ticks are not carried over here.
                foreach (var csvColumnHeader in _csvColumnHeaders)
                {
                    SampleGroupInsertItemViewModel sampleGroupInsertItem = new SampleGroupInsertItemViewModel(csvColumnHeader.ColumnId, csvColumnHeader.ColumnName, _applicationController, this);
                    _sampleGroupInsertViewModels.Add(sampleGroupInsertItem);
                }
            }
        }

        /// <summary>
        /// Reads every row of the group column and returns the distinct non-empty names. For
        /// example, with delimiter ' ' the cells "A B" and "B C" yield A, B and C.
        /// </summary>
        private ReadOnlyCollection<string> GetAllSampleGroupsFromColumn()
        {
            Dictionary<string, bool> sampleGroupNameList = new Dictionary<string, bool>();
            // An empty or non-integer column, or a reader that is not a CsvImportReader, yields an
            // empty list without touching the file.
            if (string.IsNullOrEmpty(SampleGroupColumn))
            {
                return new List<string>().AsReadOnly();
            }
            int sampleGroupColumn;
            if (!int.TryParse(SampleGroupColumn, out sampleGroupColumn))
            {
                return new List<string>().AsReadOnly();
            }
            var csvImportReader = SampleImportFilter.ImportReader as CsvImportReader;
            if (csvImportReader == null)
            {
                return new List<string>().AsReadOnly();
            }
            // Init then separator and header settings precede Open, the same order every reader
            // use in this class follows.
            csvImportReader.Init();
            SetCSVReaderSeparatorChar(csvImportReader);
            try
            {
                // char.Parse throws FormatException when the delimiter is "", which the catch
                // below turns into an empty list.
                csvImportReader.SampleGroupDelimiter = char.Parse(SampleGroupSeparatorCharacter);
                csvImportReader.Open(ImportFilename, SelectedEncoding);
                // ReadLine returning null marks the end of the file.
                while (true)
                {
                    string[] csvRow = csvImportReader.ReadLine();
                    if (csvRow == null)
                    {
                        break;
                    }
                    // A single row too short for the column discards all names found so far and
                    // returns an empty list.
                    if (1 > sampleGroupColumn || sampleGroupColumn > csvRow.Length)
                    {
                        return new List<string>().AsReadOnly();
                    }
                    string wholeSampleGroupString = csvRow[sampleGroupColumn - 1];
                    // Consecutive delimiters produce empty pieces, which the check below skips.
                    var seperatedSampleGroupStrings = wholeSampleGroupString.Split(char.Parse(SampleGroupSeparatorCharacter));
                    foreach (string sampleGroupString in seperatedSampleGroupStrings)
                    {
                        // The dictionary serves as a set of names, so a name repeated across rows
                        // is kept once.
                        if (!string.IsNullOrEmpty(sampleGroupString) && !sampleGroupNameList.ContainsKey(sampleGroupString))
                        {
                            sampleGroupNameList.Add(sampleGroupString, true);
                        }
                    }
                }
            }
            catch (FormatException)
            {
                // Other exceptions add CSVMalformedError but still return the names read before
                // the failure.
                return new List<string>().AsReadOnly();
            }
            catch (Exception)
            {
                AddErrorToken("CSVMalformedError");
            }
            finally
            {
                // The reader is closed on every path, including the early returns inside the loop.
                csvImportReader.Close();
            }

            return sampleGroupNameList.Keys.ToList().AsReadOnly();
        }

        /// <summary>
        /// Builds the header list from the file's first line, numbering columns from 1; for
        /// example, "Well;Name;Id" yields 1 Well, 2 Name, 3 Id. Without headers these are the first
        /// data row's values.
        /// </summary>
        private void FillCSVColumnHeadersArray()
        {
            if (string.IsNullOrEmpty(_importFilename) ||
                !File.Exists(_importFilename))
            {
                return;
            }

            // Called only from the ImportFilename setter after it installed a CsvImportReader,
            // which this cast relies on.
            var csvImportReader = _sampleImportFilter.ImportReader as CsvImportReader;
            csvImportReader.Init();
            SetCSVReaderSeparatorChar(csvImportReader);
            // Set after SetCSVReaderSeparatorChar, which copies the header checkbox into
            // HasHeaders, so this override wins for this read.
            csvImportReader.HasHeaders = false;
            try
            {
                // Cleared inside the try, so any exception leaves an empty or partial list and
                // records CSVMalformedError.
                _csvColumnHeaders.Clear();
                csvImportReader.Open(ImportFilename, SelectedEncoding);
                var columnHeaders = csvImportReader.ReadLine();
                // Ids start at 1 to match the 1-based column numbers the user types elsewhere.
                int id = 1;
                foreach (var columnHeader in columnHeaders)
                {
                    CSVColumnHeader column = new CSVColumnHeader();
                    column.ColumnName = columnHeader;
                    column.ColumnId = id;
                    _csvColumnHeaders.Add(column);
                    id++;
                }
            }
            catch (Exception)
            {
                AddErrorToken("CSVMalformedError");
            }
            finally
            {
                csvImportReader.Close();
            }
        }

        /// <summary>
        /// Auto-maps header names to existing groups: a header exactly equal to a group's display
        /// name sets that group's column row; for example, header "Positive" in column 6 sets group
        /// Positive's column to "6".
        /// </summary>
        private void HandleFileGroupsFromColumnHeader()
        {
            // In one-column mode groups come from cell values, not headers, so no mapping is done.
            if (IsAllGroupsInOneColumnsChecked)
            {
                return;
            }
            var project = _applicationController.GetCurrentProject();
            var sampleArea = project.FindFunctionalArea<SampleArea>();
            if (sampleArea == null) { return; }
            bool startPropertyChangedEvent = false;
            foreach (CSVColumnHeader columnHeader in _csvColumnHeaders)
            {
                // The match is case-sensitive, unlike the one-column mapping, and a matching group
                // that is not a SampleGroup becomes null and is skipped.
                SampleGroup matchingSampleGroup = sampleArea.PositionGroups.Where(g => g.DisplayName == columnHeader.ColumnName).Select(g => g as SampleGroup).FirstOrDefault();
                if (matchingSampleGroup != null)
                {
                    foreach (SampleGroupColumnItemViewModel sampleGroupColumn in _sampleGroupColumnViewModels)
                    {
                        if (sampleGroupColumn.SampleGroup == matchingSampleGroup)
                        {
                            sampleGroupColumn.Column = columnHeader.ColumnId.ToString();
                            startPropertyChangedEvent = true;
                        }
                    }
                }
            }
            // Any match switches to read-from-file mode, which clears the other group modes and
            // shows the group grid.
            if (startPropertyChangedEvent)
            {
                IsReadSampleGroupsFromFileChecked = true;
            }
        }

         /// <summary>
         /// Tab separator. Checking it unchecks the other three, whose setters run DoPreview again;
         /// none of the separator setters raises its own change notification, relying on the
         /// property refresh at the end of DoPreview.
         /// </summary>
         public bool IsTabSeparatorChecked
         {
             get { return _isTabSeparatorChecked; }
             set
             {
                 if (_isTabSeparatorChecked == value)
                 {
                     return;
                 }
                 _isTabSeparatorChecked = value;

                 // Siblings are cleared after this flag is set, so their previews already read
                 // with tab.
                 if (_isTabSeparatorChecked)
                 {
                     IsOtherSeparatorChecked = false;
                     IsSemicolonSeparatorChecked = false;
                     IsCommaSeparatorChecked = false;
                 }

                 DoPreview();
                 
                 // Group names are re-split only when this separator becomes active, since the new
                 // delimiter changes the columns.
                 if (value)
                 {
                     ReadAllSampleGroupsInOneColumn();
                 }
             }
         }
         
         public bool IsSemicolonSeparatorChecked
         {
             get { return _isSemicolonSeparatorChecked; }
             set
             {
                 if (_isSemicolonSeparatorChecked == value)
                 {
                     return;
                 }
                 _isSemicolonSeparatorChecked = value;

                 if (_isSemicolonSeparatorChecked)
                 {
                     IsOtherSeparatorChecked = false;
                     IsTabSeparatorChecked = false;
                     IsCommaSeparatorChecked = false;
                 }

                 DoPreview();

                 if (value)
                 {
                     ReadAllSampleGroupsInOneColumn();
                 }
             }
         }
         
         public bool IsCommaSeparatorChecked
         {
             get { return _isCommaSeparatorChecked; }
             set
             {
                 if (_isCommaSeparatorChecked == value)
                 {
                     return;
                 }
                 _isCommaSeparatorChecked = value;

                 if (_isCommaSeparatorChecked)
                 {
                     IsOtherSeparatorChecked = false;
                     IsTabSeparatorChecked = false;
                     IsSemicolonSeparatorChecked = false;
                 }

                 DoPreview();

                 if (value)
                 {
                     ReadAllSampleGroupsInOneColumn();
                 }
             }
         }
         
         /// <summary>
         /// Unlike the other separators, this one also enables the text box for the custom
         /// character.
         /// </summary>
         public bool IsOtherSeparatorChecked
         {
             get { return _isOtherSeparatorChecked; }
             set
             {
                 if (_isOtherSeparatorChecked == value)
                 {
                     return;
                 }
                 _isOtherSeparatorChecked = value;

                 // Leaving this mode disables the character box; the typed character is kept for
                 // later.
                 if (!_isOtherSeparatorChecked)
                 {
                     IsOtherSeparatorCharEnabled = false;
                 }
                 else
                 {
                     IsOtherSeparatorCharEnabled = true;
                     IsTabSeparatorChecked = false;
                     IsSemicolonSeparatorChecked = false;
                     IsCommaSeparatorChecked = false;
                 }

                 DoPreview();

                 if (value)
                 {
                     ReadAllSampleGroupsInOneColumn();
                 }
             }
         }

         public bool IsOtherSeparatorCharEnabled
         {
             get { return _isOtherSeparatorCharEnabled; }
             set
             {
                 if (_isOtherSeparatorCharEnabled == value)
                 {
                     return;
                 }
                 _isOtherSeparatorCharEnabled = value;
                 RaisePropertyChanged("IsOtherSeparatorCharEnabled");
                 DoPreview();
             }
         }

         /// <summary>
         /// The custom delimiter; an empty value leaves the reader's Delimiter untouched and
         /// DoPreview reports NoSeparatorCharacterEnteredError.
         /// </summary>
         public string OtherSeparatorChar
         {
             get { return _otherSeparatorChar; }
             set
             {
                 if (_otherSeparatorChar == value)
                 {
                     return;
                 }
                 // Preview first, then group names, because both read the file with the new
                 // delimiter.
                 _otherSeparatorChar = value;
                 DoPreview();
                 ReadAllSampleGroupsInOneColumn();
                 RaisePropertyChanged("OtherSeparatorChar");
            }
        }

         /// <summary>
         /// Auto-arrange and read-positions-from-file exclude each other; turning auto-arrange on
         /// unchecks the other, enables the start box and replaces the hint. Turning it off does
         /// not switch the other mode on.
         /// </summary>
         public bool IsAutoarrangeSamplesChecked
         {
             get { return _isAutoarrangeSamplesChecked; }
             set
             {
                 if (_isAutoarrangeSamplesChecked == value)
                 {
                     return;
                 }
                 _isAutoarrangeSamplesChecked = value;
                 DoPreview();
                 RaisePropertyChanged("IsAutoarrangeSamplesChecked");

                 // The notification is raised explicitly because the token list changed without a
                 // setter.
                 if (_isAutoarrangeSamplesChecked)
                 {
                     IsReadPositionsFromFileChecked = false;
                     IsStartSamplesAtPositionTextBoxEnabled = true;
                     _notificationTokens.Clear();
                     _notificationTokens.Add("IsAutoarrangeSamplesMsg");
                     RaisePropertyChanged("Notifications");
                 }
                 else
                 {
                     IsStartSamplesAtPositionTextBoxEnabled = false;
                 }
             }
         }

         /// <summary>
         /// When on, each sample's well comes from the file column set in
         /// ReadSamplesFromFileTextBox; turning it on unchecks auto-arrange and shows its own hint.
         /// </summary>
         public bool IsReadPositionsFromFileChecked
         {
             get { return _isReadPositionsFromFileChecked; }
             set
             {
                 try
                 {
                     if (_isReadPositionsFromFileChecked == value)
                     {
                         return;
                     }
                     _isReadPositionsFromFileChecked = value;
                     DoPreview();
                     RaisePropertyChanged("IsReadPositionsFromFileChecked");

                     // Setting auto-arrange false runs its else branch, disabling the
                     // start-position box.
                     if (_isReadPositionsFromFileChecked)
                     {
                         IsAutoarrangeSamplesChecked = false;
                         _notificationTokens.Clear();
                         _notificationTokens.Add("IsReadPositionsFromFileMsg");
                         RaisePropertyChanged("Notifications");
                     }
                 }
                 catch (Exception error)
                 {
                     _applicationController.ShowErrorMessageDialog(error.Message, error);
                 }
             }
         }

         /// <summary>
         /// Lists the plate choices for wells read from the file: first the localized "take plate
         /// from file" entry, then "coordinate: name" for each plate on the robot's base plate.
         /// </summary>
         public ReadOnlyCollection<string> PositionsFromFilePlates
         {
             get
             {
                 List<string> readPlatesFromFileStrings = new List<string>();
                // This entry stands for the empty _positionsFromFilePlate value; the setter turns
                // it back into "".
                readPlatesFromFileStrings.Add(_moduleTexts.GetText("PlateFromImportFile", "Plate from Import File"));
                ReadOnlyCollection<Plate> plates = _applicationController.GetCurrentProject().Robot.BasePlate.Plates;
                foreach (Plate plate in plates)
                {
                    // An exact type comparison, so subclasses of FluidPlate are not offered.
                    if (typeof(FluidPlate) == plate.GetType())
                     {
                        readPlatesFromFileStrings.Add(plate.DisplayCoordinate + ": " + plate.DisplayName);
                     }
                 }

                 return readPlatesFromFileStrings.AsReadOnly();
             }
         }

         /// <summary>
         /// Maps between the display list and the stored value: "" shows as the localized default,
         /// and choosing that default stores "".
         /// </summary>
         public string PositionsFromFilePlate
         {
             get
             {
                // The empty field is the sentinel for "plate from import file".
                if (_positionsFromFilePlate == "")
                {
                    return _moduleTexts.GetText("PlateFromImportFile", "Plate from Import File");
                }
                return _positionsFromFilePlate;
             }
             set
             {
                if (PositionsFromFilePlate != value)
                {
                    // The setter compares against the getter's display text, so choosing the
                    // default while already empty does nothing.
                    if (value == _moduleTexts.GetText("PlateFromImportFile", "Plate from Import File"))
                    {
                        value = "";
                    }
                    _positionsFromFilePlate = value;
                    DoPreview();
                    RaisePropertyChanged("PositionsFromFilePlate");
                }
             }
         }

         /// <summary>
         /// Column of the well names, as a 1-based number in text; validated by
         /// ValidateColumnNumber and used only when reading positions from the file.
         /// </summary>
         public string ReadSamplesFromFileTextBox
         {
             get { return _sampleWellColumn; }
             set
             {
                 if (_sampleWellColumn == value)
                 {
                     return;
                 }
                 _sampleWellColumn = value;
                 DoPreview();
                 RaisePropertyChanged("ReadSamplesFromFileTextBox");
             }
         }

         public bool IsStartSamplesAtPositionTextBoxEnabled
         {
             get { return _isStartSamplesAtPositionTextBoxEnabled; }
             set
             {
                 try
                 {
                     if (_isStartSamplesAtPositionTextBoxEnabled == value)
                     {
                         return;
                     }

                     _isStartSamplesAtPositionTextBoxEnabled = value;
                     
                     DoPreview();
 
                     RaisePropertyChanged("IsStartSamplesAtPositionTextBoxEnabled");
                 }
                 catch(Exception error)
                 {
                     _applicationController.ShowErrorMessageDialog(error.Message, error);
                 }
             }
         }

         /// <summary>
         /// Well name from which auto-arrange starts, resolved through the base plate in DoPreview;
         /// empty means the sample area's free positions are used instead.
         /// </summary>
         public string StartSamplesAtPosition
         {
             get { return _startSamplesAtPosition; }
             set
             {
                 try
                 {
                     if (_startSamplesAtPosition == value)
                     {
                         return;
                     }
                     _startSamplesAtPosition = value;
                     DoPreview();
                     RaisePropertyChanged("StartSamplesAtPosition");
                 }
                 catch (Exception error)
                 {
                     _applicationController.ShowErrorMessageDialog(error.Message, error);
                 }
             }
         }

        /// <summary>
        /// Whether the first line is a header row. Turning it off while inserting groups from
        /// headers, outside one-column mode, falls back to create-new-group; turning it on re-runs
        /// header-to-group matching.
        /// </summary>
        public bool IsFileHasHeadersChecked
         {
             get
             {
                 return _isFileHasHeadersChecked;
             }

             set
             {
                 if (_isFileHasHeadersChecked == value)
                 {
                     return;
                 }
                 _isFileHasHeadersChecked = value;
                 // Insert rows in column mode are header names, so without headers insert mode
                 // cannot continue.
                 if(!_isFileHasHeadersChecked)
                 {
                     if (IsInsertSampleGroupsFromFileChecked && !IsAllGroupsInOneColumnsChecked)
                     {
                         IsCreateNewGroupChecked = true;
                     }
                 }
                 else
                 {
                     HandleFileGroupsFromColumnHeader();
                 }

                 // The read grid depends on headers: with headers the combo grid shows, without
                 // them the plain grid.
                 if (IsReadSampleGroupsFromFileChecked)
                 {
                     HandleReadSampleGroupsFromFileDGVisibility();
                 }

                 DoPreview();

                 if (IsAllGroupsInOneColumnsChecked)
                 {
                     ReadAllSampleGroupsInOneColumn();
                 }

                 RaisePropertyChanged("IsFileHasHeadersChecked");
             }
         }

        /// <summary>
        /// Chooses which group grid is visible from the mode flags: one-column read shows the
        /// mapping grid, insert shows the insert grid, header-based read shows the combo grid and
        /// header-less read the plain grid.
        /// </summary>
        private void HandleReadSampleGroupsFromFileDGVisibility()
        {
            // In one-column mode with neither read nor insert checked, the visibilities are left
            // unchanged.
            if (IsAllGroupsInOneColumnsChecked)
            {
                if (IsReadSampleGroupsFromFileChecked)
                {
                    ProjectSampleGroupToGroupFromFileDGVisibility = Visibility.Visible;
                    ReadSampleGroupComboDataGridVisibility = Visibility.Collapsed;
                    ReadSampleGroupDataGridVisibility = Visibility.Collapsed;
                    InsertSampleGroupDataGridVisibility = Visibility.Collapsed;
                    return;
                }
                if (IsInsertSampleGroupsFromFileChecked)
                {
                    ProjectSampleGroupToGroupFromFileDGVisibility = Visibility.Collapsed;
                    ReadSampleGroupComboDataGridVisibility = Visibility.Collapsed;
                    ReadSampleGroupDataGridVisibility = Visibility.Collapsed;
                    InsertSampleGroupDataGridVisibility = Visibility.Visible;
                    return;
                }
            }
            else
            {
                if (IsFileHasHeadersChecked)
                {
                    if (IsInsertSampleGroupsFromFileChecked)
                    {
                        ReadSampleGroupComboDataGridVisibility = Visibility.Collapsed;
                        ReadSampleGroupDataGridVisibility = Visibility.Collapsed;
                        ProjectSampleGroupToGroupFromFileDGVisibility = Visibility.Collapsed;
                        InsertSampleGroupDataGridVisibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        ReadSampleGroupComboDataGridVisibility = Visibility.Visible;
                        ReadSampleGroupDataGridVisibility = Visibility.Collapsed;
                        ProjectSampleGroupToGroupFromFileDGVisibility = Visibility.Collapsed;
                        InsertSampleGroupDataGridVisibility = Visibility.Collapsed;
                        return;
                    }
                }
                else
                {
                    // Without headers the combo grid cannot list header names, so the plain read
                    // grid is shown even when insert is checked.
                    ReadSampleGroupComboDataGridVisibility = Visibility.Collapsed;
                    ProjectSampleGroupToGroupFromFileDGVisibility = Visibility.Collapsed;
                    InsertSampleGroupDataGridVisibility = Visibility.Collapsed;
                    ReadSampleGroupDataGridVisibility = Visibility.Visible;
                    return;
                }
            }
        }

        /// <summary>
        /// Insert is refused for password-protected projects; otherwise it is allowed in one-column
        /// mode or when headers exist.
        /// </summary>
        public bool IsInsertSampleGroupsFromFileEnabled
        {
            get 
            {
                var project = _applicationController.GetCurrentProject();
                if (project != null && project.IsPasswordProtected)
                    return false;
                if (IsAllGroupsInOneColumnsChecked)
                {
                    return true;
                }
                return IsFileHasHeadersChecked;
            }
        }

         /// <summary>
         /// 1-based first row to import, validated against the reader's row count from the last
         /// preview.
         /// </summary>
         public string StartImportingFromRow
         {
             get { return _startImportingFromRow; }
             set
             {
                 if (_startImportingFromRow == value)
                 {
                     return;
                 }
                 _startImportingFromRow = value;
                 DoPreview();
                 RaisePropertyChanged("StartImportingFromRow");
                 ReadAllSampleGroupsInOneColumn();
            }
        }

         /// <summary>
         /// Maximum rows to import from the start row; a positive integer, capped at 5000 by
         /// DoPreview.
         /// </summary>
         public string LimitImportCount
         {
             get { return _limitImportCount; }
             set
             {
                 if (_limitImportCount == value)
                 {
                     return;
                 }
                 _limitImportCount = value;
                 DoPreview();
                 RaisePropertyChanged("LimitImportCount");
             }
         }

         /// <summary>
         /// Rows and ranges separated by commas, spaces ignored; for example "1-3, 7" selects rows
         /// 1, 2, 3 and 7.
         /// </summary>
         public string ImportRowsTextBox
         {
             get { return _importRowsTextBox; }
             set
             {
                 if (_importRowsTextBox == value)
                 {
                     return;
                 }
                 _importRowsTextBox = value;
                 DoPreview();
                 RaisePropertyChanged("ImportRowsTextBox");
                 ReadAllSampleGroupsInOneColumn();
            }
        }

        /// <summary>
        /// 1-based column holding sample names, as text; used only when names are imported.
        /// </summary>
        public string SampleNameColumn
        {
            get { return _sampleNameColumn; }
            set
            {
                if (_sampleNameColumn == value)
                {
                    return;
                }
                _sampleNameColumn = value;
                DoPreview();
                RaisePropertyChanged("SampleNameColumn");
            }
        }

        /// <summary>
        /// 1-based column holding sample ids; DoPreview and the indexer require it whether or not
        /// names are imported.
        /// </summary>
        public string SampleIdColumn
        {
            get { return _sampleIdColumn; }
            set
            {
                if (_sampleIdColumn == value)
                {
                    return;
                }
                _sampleIdColumn = value;
                DoPreview();
                RaisePropertyChanged("SampleIdColumn");
            }
        }
        
        /// <summary>
        /// 1-based column holding concentrations, parsed with the en-us culture during preview.
        /// </summary>
        public string SampleConcentrationColumn
        {
            get { return _sampleConcentrationColumn; }
            set
            {
                if (_sampleConcentrationColumn == value)
                {
                    return;
                }
                _sampleConcentrationColumn = value;
                DoPreview();
                RaisePropertyChanged("SampleConcentrationColumn");
            }
        }

        /// <summary>
        /// 1-based column holding plate ids, used only when IsImportPlateIdChecked is set.
        /// </summary>
        public string PlateIdColumn
        {
            get { return _plateIdColumn; }
            set
            {
                if (_plateIdColumn == value)
                {
                    return;
                }
                _plateIdColumn = value;
                DoPreview();
                RaisePropertyChanged("PlateIdColumn");
            }
        }

         /// <summary>
         /// Enables the limit text box in step with the checkbox; group names are re-read because
         /// the selected rows change.
         /// </summary>
         public bool IsLimitImportCountChecked
         {
             get { return _isLimitImportCountChecked; }
             set
             {
                 if (_isLimitImportCountChecked == value)
                 {
                     return;
                 }
                 _isLimitImportCountChecked = value;
                 DoPreview();
                 RaisePropertyChanged("IsLimitImportCountChecked");

                 if (!_isLimitImportCountChecked)
                 {
                     IsLimitImportCountTextEnabled = false;
                 }
                 else
                 {
                     IsLimitImportCountTextEnabled = true;
               }
                 ReadAllSampleGroupsInOneColumn();
             }
         }


         /// <summary>
         /// Start-row mode and row-list mode exclude each other. Entering start mode restores the
         /// limit box from its checkbox; leaving it disables the box.
         /// </summary>
         public bool IsStartAtRowChecked
         {
             get { return _isStartAtRowChecked; }
             set
             {
                 if (_isStartAtRowChecked == value)
                 {
                     return;
                 }
                 _isStartAtRowChecked = value;

                 if (_isStartAtRowChecked)
                 {
                     IsImportRowsChecked = false;
                     IsLimitImportCountTextEnabled = IsLimitImportCountChecked;
                 }
                 else
                 {
                     IsLimitImportCountTextEnabled = false;
                 }
                 RaisePropertyChanged("IsStartAtRowChecked");
                 DoPreview();
             }
         }
         
         /// <summary>
         /// Checking the row list unchecks start-row mode, which also disables the limit box
         /// through that setter.
         /// </summary>
         public bool IsImportRowsChecked
         {
             get { return _isImportRowsChecked; }
             set
             {
                 if (_isImportRowsChecked == value)
                 {
                     return;
                 }
                 _isImportRowsChecked = value;

                 if (_isImportRowsChecked)
                 {
                     IsStartAtRowChecked = false;
                 }
                 RaisePropertyChanged("IsImportRowsChecked");
                 DoPreview();
                 ReadAllSampleGroupsInOneColumn();
            }
        }

        /// <summary>
        /// Only controls whether the limit box is editable; DoPreview reads
        /// IsLimitImportCountChecked, not this flag.
        /// </summary>
        public bool IsLimitImportCountTextEnabled
        {
            get { return _isLimitImportCountTextEnabled; }
            set
            {
                if (_isLimitImportCountTextEnabled == value)
                {
                    return;
                }
                _isLimitImportCountTextEnabled = value;
                RaisePropertyChanged("IsLimitImportCountTextEnabled");
                DoPreview();
            }
        }

         /// <summary>
         /// Enables the name column box in step with the checkbox; CanImport needs this or
         /// concentration import to be checked.
         /// </summary>
         public bool IsImportSampleNameChecked
         {
             get { return _isImportSampleNameChecked; }
             set
             {
                 if (_isImportSampleNameChecked == value)
                 {
                     return;
                 }

                 _isImportSampleNameChecked = value;
                 DoPreview();
                 RaisePropertyChanged("IsImportSampleNameChecked");

                 if (_isImportSampleNameChecked)
                 {
                     IsSampleNameColumTextEnabled = true;
                 }
                 else
                 {
                     IsSampleNameColumTextEnabled = false;
                 }
             }
         }

         /// <summary>
         /// UI enable flag for the name column box.
         /// </summary>
         public bool IsSampleNameColumTextEnabled
         {
             get { return _isSampleNameColumTextEnabled; }
             set
             {
                 if (_isSampleNameColumTextEnabled == value)
                 {
                     return;
                 }
                 _isSampleNameColumTextEnabled = value;
                 DoPreview();
                 RaisePropertyChanged("IsSampleNameColumTextEnabled");
             }
         }


         /// <summary>
         /// Enables the concentration column box in step with the checkbox; unchecking also stops
         /// unparsable concentrations from raising a token.
         /// </summary>
         public bool IsImportConcentrationChecked
         {
             get { return _isImportConcentrationChecked; }
             set
             {
                 if (_isImportConcentrationChecked == value)
                 {
                     return;
                 }

                 _isImportConcentrationChecked = value;
                 DoPreview();
                 RaisePropertyChanged("IsImportConcentrationChecked");

                 if (_isImportConcentrationChecked)
                 {
                     IsSampleConcentrationColumnTextEnabled = true;
                 }
                 else
                 {
                     IsSampleConcentrationColumnTextEnabled = false;
                 }
             }
         }

         public bool IsSampleConcentrationColumnTextEnabled
         {
             get { return _isSampleConcentrationColumnTextEnabled; }
             set
             {
                 if (_isSampleConcentrationColumnTextEnabled == value)
                 {
                     return;
                 }
                 _isSampleConcentrationColumnTextEnabled = value;
                 RaisePropertyChanged("IsSampleConcentrationColumnTextEnabled");
             }
         }

        /// <summary>
        /// Enables the plate id box in step with the checkbox; DoPreview only parses PlateIdColumn
        /// while this is set.
        /// </summary>
        public bool IsImportPlateIdChecked
        {
            get { return _isImportPlateIdChecked; }
            set
            {
                if (_isImportPlateIdChecked == value)
                {
                    return;
                }

                _isImportPlateIdChecked = value;
                DoPreview();
                if (_isImportPlateIdChecked)
                {
                    IsPlateIdColumnTextEnabled = true;
                }
                else
                {
                    IsPlateIdColumnTextEnabled = false;
                }
                RaisePropertyChanged("IsImportPlateIdChecked");
            }
        }

        public bool IsPlateIdColumnTextEnabled
        {
            get { return _isPlateIdColumnTextEnabled; }
            set
            {
                if (_isPlateIdColumnTextEnabled == value)
                {
                    return;
                }
                _isPlateIdColumnTextEnabled = value;
                RaisePropertyChanged("IsPlateIdColumnTextEnabled");
            }
        }

         /// <summary>
         /// Puts every sample into one existing group. Checking it clears the three other group
         /// modes and enables the group combo box.
         /// </summary>
         public bool IsAddSamplesToGroupChecked
         {
             get { return _isAddSamplesToGroupChecked; }
             set
             {
                 if (_isAddSamplesToGroupChecked == value)
                 {
                     return;
                 }
                 _isAddSamplesToGroupChecked = value;
                 DoPreview();
                 RaisePropertyChanged("IsAddSamplesToGroupChecked");

                 // In this mode DoPreview replaces each sample's groups with
                 // _selectedExistingSampleGroup.
                 if (_isAddSamplesToGroupChecked)
                 {
                    IsCreateNewGroupChecked = false;
                    IsReadSampleGroupsFromFileChecked = false;
                    IsInsertSampleGroupsFromFileChecked = false;
                     IsExistingSampleGroupsComboBoxEnabled = true;
                 }
                 else
                 {
                     IsExistingSampleGroupsComboBoxEnabled = false;
                 }
             }
         }

         /// <summary>
         /// The getter falls back to the first snapshot group while none is chosen; ShowDialog also
         /// stores that group in the field.
         /// </summary>
         public SampleGroup SelectedExistingSampleGroup
         {
             get 
             {                  
                 if(_selectedExistingSampleGroup == null && _orderedContentGroups != null && _orderedContentGroups.Count > 0)
                 {
                     return _orderedContentGroups[0];
                 }
                 return _selectedExistingSampleGroup;
             }
             // A new choice re-runs the preview so the groups shown per sample follow it.
             set
             {
                 if (_selectedExistingSampleGroup == value)
                 {
                     return;
                 }

                 _selectedExistingSampleGroup = value;
                 RaisePropertyChanged("SelectedExistingSampleGroup");
                 DoPreview();
             }
         }

         /// <summary>
         /// Reads group membership from the file. Checking it clears the other group modes, enables
         /// the grid and, in one-column mode, rebuilds the mapping rows first.
         /// </summary>
         public bool IsReadSampleGroupsFromFileChecked
         {
             get { return _isReadSampleGroupsFromFileChecked; }
             set
             {
                 if (_isReadSampleGroupsFromFileChecked == value)
                 {
                     return;
                 }

                 _isReadSampleGroupsFromFileChecked = value;
                 DoPreview();
                 RaisePropertyChanged("IsReadSampleGroupsFromFileChecked");

                 if (_isReadSampleGroupsFromFileChecked)
                 {
                     // The mapping rows must exist before DoPreview reads
                     // ProjectSampleGroupFileNameViewModels in this mode.
                     if (IsAllGroupsInOneColumnsChecked)
                     {
                         _sampleGroupToGroupsFromOneColumnOfFileViewModels = GetProjectSampleGroupsToSampleGroupsFromFileViewModels();
                         RaisePropertyChanged("ProjectSampleGroupFileNameViewModels");
                     }
                     
                     HandleReadSampleGroupsFromFileDGVisibility();
                     // The insert grid is collapsed explicitly, since the visibility helper leaves
                     // it unchanged when no branch applies.
                     InsertSampleGroupDataGridVisibility = Visibility.Collapsed;
                     IsCreateNewGroupChecked = false;
                     IsAddSamplesToGroupChecked = false;
                     IsInsertSampleGroupsFromFileChecked = false;
                     IsSampleGroupDataGridEnabled = true;
                 }
                 else
                 {
                     IsSampleGroupDataGridEnabled = false;
                 }
             }
         }

         /// <summary>
         /// Unlike the other visibility setters, this one raises the change notification even when
         /// the value is unchanged.
         /// </summary>
         public Visibility ProjectSampleGroupToGroupFromFileDGVisibility
         {
             get
             {
                 return _projectSampleGroupToGroupFromFileVisibility;
             }
             set
             {
                 _projectSampleGroupToGroupFromFileVisibility = value;
                 RaisePropertyChanged("ProjectSampleGroupToGroupFromFileDGVisibility");
             }
         }
         public Visibility ReadSampleGroupComboDataGridVisibility
         {
             get
             {
                 return _readSampleGroupComboDataGridVisibility;
             }
             set
             {
                 if (_readSampleGroupComboDataGridVisibility == value)
                 {
                     return;
                 }
                 
                 _readSampleGroupComboDataGridVisibility = value;
                 RaisePropertyChanged("ReadSampleGroupComboDataGridVisibility");
             }
         }

         public Visibility ReadSampleGroupDataGridVisibility
         {
             get
             {
                 return _readSampleGroupDataGridVisibility;
             }
             set
             {
                 if (_readSampleGroupDataGridVisibility == value)
                 {
                     return;
                 }

                 _readSampleGroupDataGridVisibility = value;
                 RaisePropertyChanged("ReadSampleGroupDataGridVisibility");
             }
         }

         public Visibility InsertSampleGroupDataGridVisibility
         {
             get
             {
                 return _insertSampleGroupDataGridVisibility;
             }

             set
             {
                 if (_insertSampleGroupDataGridVisibility == value)
                 {
                     return;
                 }
                 
                 _insertSampleGroupDataGridVisibility = value;
                 RaisePropertyChanged("InsertSampleGroupDataGridVisibility");
             }
         }

         /// <summary>
         /// Creates new groups from the file. Checking it shows only the insert grid, clears the
         /// other group modes and rebuilds the insert rows; DoPreview runs in both directions.
         /// </summary>
         public bool IsInsertSampleGroupsFromFileChecked
         {
             get { return _isInsertSampleGroupsFromFileChecked; }
             set
             {
                 if (_isInsertSampleGroupsFromFileChecked == value)
                 {
                     return;
                 }

                 _isInsertSampleGroupsFromFileChecked = value;
                 RaisePropertyChanged("IsInsertSampleGroupsFromFileChecked");

                 // Visibilities are set directly here instead of through the helper, so the insert
                 // grid shows even without headers.
                 if (_isInsertSampleGroupsFromFileChecked)
                 {
                     ReadSampleGroupDataGridVisibility = Visibility.Collapsed;
                     ReadSampleGroupComboDataGridVisibility = Visibility.Collapsed;
                     ProjectSampleGroupToGroupFromFileDGVisibility = Visibility.Collapsed;
                     InsertSampleGroupDataGridVisibility = Visibility.Visible;
                     IsCreateNewGroupChecked = false;
                     IsAddSamplesToGroupChecked = false;
                     IsReadSampleGroupsFromFileChecked = false;
                     IsSampleGroupDataGridEnabled = true;
                     FillInsertSampleGroupDataGrid();
                 }
                 else
                 {
                     IsSampleGroupDataGridEnabled = false;
                 }
                 DoPreview();
             }
         }

         /// <summary>
         /// Enables the group grids; any change re-runs the preview.
         /// </summary>
         public bool IsSampleGroupDataGridEnabled
         {
             get { return _isSampleGroupDataGridEnabled; }
             set
             {
                 if (_isSampleGroupDataGridEnabled == value)
                 {
                     return;
                 }

                 _isSampleGroupDataGridEnabled = value;
                 RaisePropertyChanged("IsSampleGroupDataGridEnabled");
                 DoPreview();
             }
         }

         /// <summary>
         /// Re-reads the project's position groups on each access; an empty list is returned when
         /// there is no sample area or no group.
         /// </summary>
         public ReadOnlyCollection<SampleGroup> ExistingSampleGroups
         {
             get 
             {
                 SampleArea sampleArea = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
                 if (sampleArea == null || sampleArea.PositionGroups == null || sampleArea.PositionGroups.Count < 1)
                 {
                     return new List<SampleGroup>().AsReadOnly();
                 }
                 List<SampleGroup> sampleGroups = new List<SampleGroup>();
                 // The as-cast turns any position group that is not a SampleGroup into a null
                 // entry.
                 sampleGroups = sampleArea.PositionGroups.Select(sg => sg as SampleGroup).ToList();
                 return sampleGroups.AsReadOnly();
             }
         }

         /// <summary>
         /// The distinct names from the group column as of the last read.
         /// </summary>
         public ReadOnlyCollection<string> ExistingSampleGroupNamesFromImportFile
         {
             get
             {
                 return _allSampleGroupsFromAColumnOfFile.AsReadOnly();
             }
         }

         public ReadOnlyCollection<SampleGroupColumnItemViewModel> ExistingSampleGroupsForDataGrid
         {
             get { return _sampleGroupColumnViewModels.AsReadOnly(); }
         }

         public ReadOnlyCollection<SampleGroupInsertItemViewModel> InsertSampleGroupsForDataGrid
         {
             get
             {
                 return _sampleGroupInsertViewModels.AsReadOnly();
             }
         }

         /// <summary>
         /// Null until the mapping rows are first computed by ReadAllSampleGroupsInOneColumn,
         /// FillInsertSampleGroupDataGrid or the read-from-file setter.
         /// </summary>
         public ReadOnlyCollection<ProjectSampleGroupToNameFromFileMappingViewModel> ProjectSampleGroupFileNameViewModels
         {
             get
             {
                 return _sampleGroupToGroupsFromOneColumnOfFileViewModels;
             }
         }

        /// <summary>
        /// Header columns not already claimed by another field; for example, with five headers and
        /// well 1, name 2, id 3, concentration 4 only column 5 remains.
        /// </summary>
        public ReadOnlyCollection<CSVColumnHeader> AvailableColumns
         {
             get
             {
                 List<CSVColumnHeader> availableColumns = new List<CSVColumnHeader>();

                 foreach (var column in _csvColumnHeaders)
                 {
                     if (IsReadPositionsFromFileChecked)
                     {
                         if (ReadSamplesFromFileTextBox == column.ColumnId.ToString()) continue;
                     }

                     if (IsImportSampleNameChecked)
                     {
                         if (SampleNameColumn == column.ColumnId.ToString()) continue;
                     }

                     // The id column is excluded whatever the checkboxes say, matching its
                     // required status in DoPreview.
                     if (SampleIdColumn == column.ColumnId.ToString()) continue;

                     if (IsImportConcentrationChecked)
                     {
                         if (SampleConcentrationColumn == column.ColumnId.ToString()) continue;
                     }

                     availableColumns.Add(column);
                 }

                 return availableColumns.AsReadOnly();
             }
         }

         /// <summary>
         /// Enables the combo box of existing groups in add-to-group mode; any change re-runs the
         /// preview.
         /// </summary>
         public bool IsExistingSampleGroupsComboBoxEnabled
         {
             get { return _isExistingSampleGroupsComboBox; }
             set
             {
                 if (_isExistingSampleGroupsComboBox == value)
                 {
                     return;
                 }
                 _isExistingSampleGroupsComboBox = value;
                 RaisePropertyChanged("IsExistingSampleGroupsComboBoxEnabled");
                 DoPreview();
             }
         }

         /// <summary>
         /// Raw text of the loaded file as shown in the file view.
         /// </summary>
         public string FileViewText
         {
             get { return _filePreviewText; }
             set
             {
                 // The null check lets the first assignment through even when the backing field is
                 // null.
                 if (_filePreviewText != null && _filePreviewText.Equals(value))
                     return;
                 _filePreviewText = value;
                 RaisePropertyChanged("FileViewText");
             }
         }

        /// <summary>
        /// Preview rows bound by the view, refreshed through the ImportedSampleList notification at
        /// the end of DoPreview.
        /// </summary>
        public ReadOnlyCollection<ImportedSamplesItemViewModel> ImportedSampleList
        {
            get { return _importedSampleViewModelList.AsReadOnly(); }
        }

        /// <summary>
        /// Appends one preview row; DoPreview clears the list first and adds one row per sample
        /// read.
        /// </summary>
        public void AddImportedSampleViewModel(ImportedSamplesItemViewModel vm)
        {
            _importedSampleViewModelList.Add(vm);
        }

        public void ClearImportedSampleViewModel()
        {
            _importedSampleViewModelList.Clear();
        }

        /// <summary>
        /// Public entry point for raising PropertyChanged on this view model from outside.
        /// </summary>
        public void RefreshDependencyProperty(string propName)
        {
            RaisePropertyChanged(propName);
        }

        /// <summary>
        /// Ignores a token already present, so Error lists each message once.
        /// </summary>
        private void AddErrorToken(string errorToken)
        {
            if (!_errorTokens.Contains(errorToken))
            {
                _errorTokens.Add(errorToken);
            }
        }

        /// <summary>
        /// Removing a missing token does nothing.
        /// </summary>
        private void RemoveErrorToken(string errorToken)
        {
            if (_errorTokens.Contains(errorToken))
            {
                _errorTokens.Remove(errorToken);
            }
        }

        /// <summary>
        /// Rebuilds the preview and the error list from the current options: it checks the file,
        /// configures the shared reader, reads the samples, validates every sample and then
        /// notifies all bindings.
        /// </summary>
        public void DoPreview()
        {
            // Without a file only SelectFilename is added and earlier tokens remain, because the
            // clearing below has not happened yet.
            if (string.IsNullOrEmpty(_importFilename) || !File.Exists(_importFilename))
            {
                AddErrorToken("SelectFilename");
                return;
            }

            CsvImportReader reader = null;
            // Tokens are cleared so this preview reports only current problems, including ones
            // added earlier by the filename setter or group reading.
            _errorTokens.Clear();

            try
            {
                //let's read the whole file once again, since user might have made changes on file with new editor in the meanwhile
                if (!_doesFileExist)
                {
                    // The flag comes from the last filename assignment, while the check above
                    // tested the disk again.
                    AddErrorToken("FileDoesNotExist");
                }

                // Preview rows are cleared before any further early return, so a failed preview
                // shows no rows.
                ClearImportedSampleViewModel();
                
                Project project = _applicationController.GetCurrentProject();
                SampleArea sampleArea = project.FindFunctionalArea<SampleArea>();

                // The reader installed by the ImportFilename setter; it is reconfigured from
                // scratch on each preview.
                reader = SampleImportFilter.ImportReader as CsvImportReader;
                reader.Init();

                SetCSVReaderSeparatorChar(reader);
                // Opening and closing only tests whether the file can be read; the real read
                // happens in reader.Read further down.
                try
                {
                    reader.Open(ImportFilename, SelectedEncoding);
                }
                catch (Exception)
                {
                    AddErrorToken("CSVMalformedError");
                }
                finally
                {
                    reader.Close();
                }

                try
                {
                    // The row count feeds ValidateRowNumber and the start-row range below.
                    _readerRowCount = reader.NumberOfEntries();
                }
                catch (ArgumentException ex)
                {
                    // This is the message Dictionary.Add uses for a duplicate key; such a failure
                    // counts as a malformed file and stops the preview, while other
                    // ArgumentExceptions leave the previous row count in place.
                    if(ex.Message == "An item with the same key has already been added.")
                    {
                        AddErrorToken("CSVMalformedError");
                        RaisePropertyChanged("Error");
                        return;
                    }
                }
                // A file that could not be opened is not configured further, since every later
                // step reads it.
                if (_errorTokens.Contains("CSVMalformedError"))
                {
                    return;
                }
                // -1 marks a column that was not configured; the range check after reading ignores
                // these.
                int sampleNameColumnNumber = -1;
                int sampleIdColumnNumber = -1;
                int concentrationColumnNumber = -1;
                int sampleWellColumnNumber = -1;
                int plateIdColumnNumber = -1;

                // Links groups to file data: column maps for header mode, or column 0 plus a name
                // for one-column mode.
                List<SampleGroupColumnMap> sampleGroupMapping = new List<SampleGroupColumnMap>();
                if (IsReadSampleGroupsFromFileChecked)
                {
                    // In one-column mode each project group is matched by the name chosen in its
                    // mapping row.
                    if (IsAllGroupsInOneColumnsChecked)
                    {
                        foreach(ProjectSampleGroupToNameFromFileMappingViewModel projectSampleGroupToNameFromFile in ProjectSampleGroupFileNameViewModels)
                        {
                            sampleGroupMapping.Add(new SampleGroupColumnMap(projectSampleGroupToNameFromFile.SamplGroup, 0) { SampleGroupNameFromImportFile = projectSampleGroupToNameFromFile.SelectedSampleGroupNameFromFile});
                        }
                    }
                    else
                    {
                        ReadOnlyCollection<SampleGroupColumnItemViewModel> existingGroupsTable = ExistingSampleGroupsForDataGrid;

                        int sampleGroupColumnInteger;
                        foreach (SampleGroupColumnItemViewModel existingGroup in existingGroupsTable)
                        {
                            // Rows with an empty or non-integer column are skipped, so groups
                            // without a column simply receive no samples.
                            if (!string.IsNullOrEmpty(existingGroup.Column) && int.TryParse(existingGroup.Column, out sampleGroupColumnInteger))
                            {
                                sampleGroupMapping.Add(new SampleGroupColumnMap(existingGroup.SampleGroup, Convert.ToInt32(existingGroup.Column)));
                            }
                        }
                    }
                }

                // Groups to create are built as new SampleGroup objects on each preview; they are
                // only handed to the reader here, not added to the project.
                if (IsInsertSampleGroupsFromFileChecked)
                {
                    ReadOnlyCollection<SampleGroupInsertItemViewModel> sampleGroupsToInsertTable = InsertSampleGroupsForDataGrid;
                    foreach (var sampleGroupToInsert in sampleGroupsToInsertTable)
                    {
                        // Only rows whose InsertItem is set produce a group.
                        if (sampleGroupToInsert.InsertItem)
                        {
                            SampleGroup newSampleGroup = new SampleGroup();
                            newSampleGroup.DisplayName = sampleGroupToInsert.SampleGroupName;
                            if (!IsAllGroupsInOneColumnsChecked)
                            {
                                // In column mode the new group is tied to the header's column.
                                sampleGroupMapping.Add(new SampleGroupColumnMap(newSampleGroup, sampleGroupToInsert.Column));
                            }
                            else
                            {
                                // In one-column mode the group is found by its name in the group
                                // column, so the column is 0.
                                sampleGroupMapping.Add(new SampleGroupColumnMap(newSampleGroup, 0) { SampleGroupNameFromImportFile = sampleGroupToInsert.SampleGroupName });
                            }
                        }
                    }
                }

                // Convert.ToInt32 throws on text such as "x", giving InvalidColumnEnteredError
                // with the number left at -1; "0" passes here and is caught by the range check
                // after reading.
                if (IsImportSampleNameChecked)
                {
                    if (!string.IsNullOrEmpty(SampleNameColumn))
                    {
                        try
                        {
                            
                            sampleNameColumnNumber = Convert.ToInt32(SampleNameColumn);
                            reader.SampleNameColumn = sampleNameColumnNumber;
                        }
                        catch (Exception)
                        {
                            AddErrorToken("InvalidColumnEnteredError");
                        }
                    }
                    else
                    {
                        AddErrorToken("NoSampleNameColumnEnteredError");
                    }

                }

                // The id column is required in every mode; an empty value adds
                // NoSampleIdColumnEnteredError.
                if (!string.IsNullOrEmpty(SampleIdColumn))
                {
                    try
                    {
                        sampleIdColumnNumber = Convert.ToInt32(SampleIdColumn);
                        reader.SampleIdColumn = sampleIdColumnNumber;
                    }
                    catch (Exception)
                    {
                        AddErrorToken("InvalidColumnEnteredError");
                    }
                }
                else
                {
                    AddErrorToken("NoSampleIdColumnEnteredError");
                }

                // The plate id column is parsed only when plate ids are imported.
                if (IsImportPlateIdChecked)
                {
                if (!string.IsNullOrEmpty(PlateIdColumn))
                {
                    try
                    {
                        plateIdColumnNumber = Convert.ToInt32(PlateIdColumn);
                        reader.PlateIdColumn = plateIdColumnNumber;
                    }
                    catch (Exception)
                    {
                        AddErrorToken("InvalidColumnEnteredError");
                    }
                }
                else
                {
                    AddErrorToken("NoPlateIdColumnEnteredError");
                }
                }

                // Concentration parsing mirrors the name column: invalid text and missing text
                // give different tokens.
                if (IsImportConcentrationChecked)
                {
                    if (!string.IsNullOrEmpty(SampleConcentrationColumn))
                    {
                        try
                        {
                            concentrationColumnNumber = Convert.ToInt32(SampleConcentrationColumn);
                            reader.SampleConcentrationColumn = concentrationColumnNumber;
                        }
                        catch (Exception)
                        {
                            AddErrorToken("InvalidColumnEnteredError");
                        }
                    }
                    else
                    {
                        AddErrorToken("NoSampleConcentrationColumnEnteredError");
                    }
                }

                // The well column is configured only when positions come from the file.
                if (IsReadPositionsFromFileChecked)
                {
                    if (!string.IsNullOrEmpty(ReadSamplesFromFileTextBox))
                    {
                        try
                        {
                            sampleWellColumnNumber = Convert.ToInt32(ReadSamplesFromFileTextBox);
                            reader.SampleWellColumn = sampleWellColumnNumber;
                        }
                        catch (Exception)
                        {
                            AddErrorToken("InvalidColumnEnteredError");
                        }
                    }
                    else
                    {
                        AddErrorToken("NoWellPositionColumnEnteredError");
                    }
                }

                // Start-row mode turns the start and optional limit into an explicit row list.
                // With 100 rows and start 10 the list is 10 to 100; with limit 5 it is 10 to 14; a
                // limit of 6000 becomes 5000 plus a token.
                if (IsStartAtRowChecked)
                {
                    int realStartRowValue = -1;
                    int readFileRowsCount = _readerRowCount;
                    List<int> realImportRows = new List<int>();

                    if (!String.IsNullOrEmpty(StartImportingFromRow))
                    {
                        RemoveErrorToken("NoIntegerAddedMustBeGreaterZeroError");

                        if (!ValidateRowNumber(StartImportingFromRow))
                        {
                            AddErrorToken("InvalidRowEnteredError");
                        }
                        else
                        {
                            RemoveErrorToken("InvalidRowEnteredError");
                            realStartRowValue = Int32.Parse(StartImportingFromRow);
                            // Rows from the start to the end of the file: 100 - 10 + 1 = 91.
                            readFileRowsCount = _readerRowCount - realStartRowValue + 1;
                        }
                    }
                    else
                    {
                        AddErrorToken("NoIntegerAddedMustBeGreaterZeroError");
                    }

                    // A valid limit replaces the to-end count instead of being subtracted from it.
                    if (IsLimitImportCountChecked)
                    {
                        if (!String.IsNullOrEmpty(LimitImportCount))
                        {
                            RemoveErrorToken("NoLimitImportCountEnteredError");
                            RemoveErrorToken("LimitToCountTooBig_Max5000");
                            
                            if (!ValidatePositiveInteger(LimitImportCount))
                            {
                                AddErrorToken("InvalidLimitImportCountEnteredError");
                            }
                            else
                            {
                                RemoveErrorToken("InvalidLimitImportCountEnteredError");
                                readFileRowsCount = Int32.Parse(LimitImportCount);
                                // The count is capped at 5000 and the token reports the cap.
                                if (readFileRowsCount > 5000)
                                {
                                    AddErrorToken("LimitToCountTooBig_Max5000");
                                    readFileRowsCount = 5000;
                                }
                            }
                        }
                        else
                        {
                            AddErrorToken("NoLimitImportCountEnteredError");
                        }

                    }


                    // An invalid or missing start leaves -1, so an empty list is handed to the
                    // reader.
                    if (realStartRowValue > -1)
                    {
                        for (int i = 0; i < readFileRowsCount; i++)
                        {
                            realImportRows.Add(realStartRowValue + i);
                        }
                    }

                    // Always assigned in start-row mode, so a row list from a previous preview
                    // does not linger on the reader.
                    reader.ImportRows = realImportRows;
                }

                // Row-list mode expands the validated text into individual rows.
                if (IsImportRowsChecked)
                {
                    if (!String.IsNullOrEmpty(ImportRowsTextBox))
                    {
                        RemoveErrorToken("NoRowRangeEnteredError");
                        if (!ValidateRowRanges(ImportRowsTextBox))
                        {
                            AddErrorToken("InvalidRowEnteredError");
                        }
                        else
                        {
                            RemoveErrorToken("InvalidRowEnteredError");
                            // Expanded rows keep the order typed and skip duplicates, so "1-3,
                            // 2-4" becomes 1, 2, 3, 4.
                            reader.ImportRows = ImportRowsAreas(ImportRowsTextBox);
                        }
                    }
                    else
                    {
                        AddErrorToken("NoRowRangeEnteredError");
                    }
                }

                Position startPosition = null;
                // The start position is resolved once; when it stays null, auto-arrange uses the
                // sample area's free positions.
                if (IsAutoarrangeSamplesChecked)
                {
                    if (!String.IsNullOrEmpty(StartSamplesAtPosition))
                    {
                        try
                        {
                            // An unknown well name, whether returned as null or thrown, gives
                            // InvalidStartPositionError; an occupied position gives
                            // TargetPositionsInUse.
                            startPosition = _applicationController.GetCurrentProject().Robot.BasePlate.GetPositionForWellName(StartSamplesAtPosition);

                            if (startPosition == null)
                            {
                                AddErrorToken("InvalidStartPositionError");
                            }
                            else
                            {
                                if (!ValidatePositionIsEmptyOrSampleArea(startPosition))
                                {
                                    AddErrorToken("TargetPositionsInUse");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            AddErrorToken("InvalidStartPositionError");
                        }

                    }
                }

                // An empty custom delimiter is reported here because SetCSVReaderSeparatorChar
                // skips it silently.
                if (IsOtherSeparatorChecked)
                {
                    if (String.IsNullOrEmpty(OtherSeparatorChar))
                    {
                        AddErrorToken("NoSeparatorCharacterEnteredError");
                    }
                }

                // The reader needs the existing groups and the mapping to attach groups to each
                // sample during Read.
                reader.ExistingSampleGroups = ExistingSampleGroups;
                reader.SampleGroupToColumnMapping = sampleGroupMapping;
                int sampleGroupColumn;
                char sampleGroupDelimiter;
                bool parsed;
                // One-column mode also passes the group column and delimiter; an invalid delimiter
                // is only reported, and the reader keeps its previous one.
                if (IsAllGroupsInOneColumnsChecked)
                {
                    reader.AreAllSamplesInOneGroup = true;
                    if (!string.IsNullOrEmpty(SampleGroupColumn) && int.TryParse(SampleGroupColumn, out sampleGroupColumn))
                    {
                        reader.SampleGroupColumnNumber = sampleGroupColumn;
                    }
                    // Same one-character rule as the SampleGroupSeparatorCharacter setter.
                    parsed = char.TryParse(SampleGroupSeparatorCharacter, out sampleGroupDelimiter);
                    if (parsed)
                    {
                        reader.SampleGroupDelimiter = sampleGroupDelimiter;
                    }
                    else
                    {
                        AddErrorToken("InvalidSampleGroupDelimiter");
                    }
                    
                }
                else
                {
                    reader.AreAllSamplesInOneGroup = false;
                }

                // Samples are collected in a temporary list so _samplesToImport changes only when
                // Read succeeds.
                List<SampleImport> tempSamplesToImport = new List<SampleImport>();

                try
                {
                tempSamplesToImport.AddRange(reader.Read());
                    // In file-group modes a sample that matched no group is dropped; for example,
                    // 10 rows with 3 unmatched yield 7 samples.
                    if (IsInsertSampleGroupsFromFileChecked || IsReadSampleGroupsFromFileChecked)
                    {
                        List<SampleImport> sampleListWithoutGroupsToRemove = new List<SampleImport>();
                        foreach (var sample in tempSamplesToImport)
                        {
                            if (sample.SampleGroups.Count() == 0)
                            {
                                sampleListWithoutGroupsToRemove.Add(sample);
                            }
                        }
                        foreach (var removeSample in sampleListWithoutGroupsToRemove)
                        {
                            tempSamplesToImport.Remove(removeSample);
                        }
                    }
                // ToList copies only the references, so the well and group changes made further
                // down reach the objects exposed by SamplesToImport.
                _samplesToImport = tempSamplesToImport.ToList();

                if (_errorTokens.Contains("CSVMalformedError"))
                {
                    _errorTokens.Remove("CSVMalformedError");
                }

                // An empty result is an error, which keeps CanImport false.
                if (tempSamplesToImport.Count < 1)
                {
                    AddErrorToken("NoSamplesToImportFound");
                }
                }
                catch (Exception)
                {
                    // When Read fails, the loop below runs over an empty list and _samplesToImport
                    // keeps its previous contents.
                    AddErrorToken("CSVMalformedError");
                }

                // Saved for ValidateColumnNumber, which the indexer and the later checks use.
                _readerColumnCount = reader.ColumnCount;

                Position nextPosition = null;
                bool noFreeSamplePositionLeft = false;

                // A configured column beyond the file's width, or a given value below 1, is
                // invalid; for example, with 4 columns a concentration column of "5" raises
                // InvalidColumnEnteredError.
                if (sampleWellColumnNumber > reader.ColumnCount ||
                    sampleNameColumnNumber > reader.ColumnCount ||
                    sampleIdColumnNumber > reader.ColumnCount ||
                    concentrationColumnNumber > reader.ColumnCount ||
                    plateIdColumnNumber > reader.ColumnCount ||
                    (sampleWellColumnNumber < 1 && IsReadPositionsFromFileChecked && !string.IsNullOrEmpty(ReadSamplesFromFileTextBox)) ||
                    (sampleNameColumnNumber < 1 && IsImportSampleNameChecked && !string.IsNullOrEmpty(SampleNameColumn)) ||
                    (sampleIdColumnNumber < 1 && !string.IsNullOrEmpty(SampleIdColumn)) ||
                    (plateIdColumnNumber < 1 && IsImportPlateIdChecked && !string.IsNullOrEmpty(PlateIdColumn)) ||
                    (concentrationColumnNumber < 1 && IsImportConcentrationChecked && !string.IsNullOrEmpty(SampleConcentrationColumn)))
                {
                    AddErrorToken("InvalidColumnEnteredError");
                }

                // Group column rows are checked against the file width; one bad row is enough, so
                // the loop stops at the first.
                if (IsReadSampleGroupsFromFileChecked)
                {
                    foreach (SampleGroupColumnItemViewModel vm in ExistingSampleGroupsForDataGrid)
                    {
                        if (!String.IsNullOrEmpty(vm.Column) && !ValidateColumnNumber(vm.Column))
                        {
                            AddErrorToken("InvalidColumnEnteredError");
                            break;
                        }
                    }
                }


                // Create some new String dictionary that we'll check the well string keys against 
                // to determine if there are duplicates (we cant use the ObjectDictionary
                // because we need to search the differnet objects values in order to find duplicates)
                Dictionary<string, string> keyStringDictionary = new Dictionary<string, string>();
                // Records every well already taken by a sample from the file, so a second sample
                // with the same well is flagged.
                Dictionary<string, string> wellStringDictionary = new Dictionary<string, string>();

                foreach (var sample in tempSamplesToImport)
                {

                    ImportedSamplesItemViewModel samp2import = new ImportedSamplesItemViewModel();

                    // Add-to-group mode overrides whatever groups the reader attached.
                    if (IsAddSamplesToGroupChecked)
                    {
                        if (_selectedExistingSampleGroup != null)
                        {
                            sample.ClearSampleGroups();
                            sample.AddSampleGroup(_selectedExistingSampleGroup);

                        }
                    }

                    samp2import.Name = sample.DisplayName;
                    samp2import.Id = sample.Id;
                    double concentrationValue = 0;
                    // An unparsable concentration shows as 0.00; it is only an error when
                    // concentrations are imported.
                    if (!double.TryParse(sample.Concentration, NumberStyles.Float, _enCulture, out concentrationValue))
                    {
                        if (IsImportConcentrationChecked)
                        {
                            AddErrorToken("InvalidConcentrationFound");
                        }
                    }
                    // Displayed with two decimals, so 1.5 shows as "1.50".
                    samp2import.Concentration = concentrationValue.ToString("0.00");
                    samp2import.AddSampleGroups(sample.SampleGroups);
                    samp2import.Well = sample.Well;
                    samp2import.Parent = this;

                    AddImportedSampleViewModel(samp2import);

                        // Duplicates are found with two lower-cased keys: "name|id" and "|id". For
                        // example, A with id 7 stores "a|7" and "|7"; a later B with id 7 hits
                        // "|7" and is flagged. With an empty id the key is "|" and no duplicate is
                        // reported.
                        string idKeyString = "|" + sample.Id.ToLower();
                        string idDispalynameKeyString = sample.DisplayName.ToLower() + "|" + sample.Id.ToLower();
                        // Both keys are checked, so the same id is caught even when the names
                        // differ.
                        if ((keyStringDictionary.ContainsKey(idDispalynameKeyString) ||
                            keyStringDictionary.ContainsKey(idKeyString)) && idKeyString != "|")
                    {
                            AddErrorToken("DuplicateSampleNameAndIDWithinFileError");
                        }
                    else if (idDispalynameKeyString == "|")
                        {
                        // Both name and id empty give the bare key "|".
                        AddErrorToken("NameAndIdMustNotBeEmpty");
                    }
                    else if (!keyStringDictionary.ContainsKey(idDispalynameKeyString))
                        {
                        keyStringDictionary.Add(idDispalynameKeyString, "1");
                        if (idKeyString != idDispalynameKeyString && idKeyString != "|")
                        {
                            keyStringDictionary.Add(idKeyString, "1");
                        }
                    }
                    

                    // Auto-arrange assigns wells one sample at a time; once no free position is
                    // left, the remaining samples keep their wells from the file.
                    if (IsAutoarrangeSamplesChecked && !noFreeSamplePositionLeft)
                    {
                        // Without a start position, the sample area supplies the next free
                        // position after the previous one.
                        if (startPosition == null)
                        {
                            if (sampleArea != null)
                            {
                                // Passing null for the first sample requests the first free
                                // position.
                                nextPosition = sampleArea.GetNextFreePosition(nextPosition);
                                if (nextPosition == null)
                                {
                                    noFreeSamplePositionLeft = true;
                                    AddErrorToken("NoFreeSamplePositionLeftError");
                                }
                                else
                                {
                                    samp2import.Well = nextPosition.FullDisplayCoordinate;
                                    sample.Well = nextPosition.FullDisplayCoordinate;
                                }
                            }
                            else
                            {
                                AddErrorToken("UnableToAutoarrangeSamples.NoValidPositionsFoundError");
                            }
                        }
                        else
                        {
                            // With a start position the first sample gets it; later samples step
                            // forward with the plate's GetNextPosition.
                            if (nextPosition == null)
                            {
                                nextPosition = startPosition;
                            }
                            else
                            {
                                // Running past the last position adds the token without setting
                                // noFreeSamplePositionLeft.
                                nextPosition = nextPosition.Plate.GetNextPosition(nextPosition);
                                if (nextPosition == null)
                                {
                                    AddErrorToken("NoFreeSamplePositionLeftError");
                                }
                            }

                            if (nextPosition != null)
                            {
                                // Skips positions that are neither free nor a usable sample
                                // position until one fits or the plate ends.
                                for (; ; )
                                {
                                    if (ValidatePositionIsEmptyOrSampleArea(nextPosition))
                                    {
                                        samp2import.Well = nextPosition.FullDisplayCoordinate;
                                        sample.Well = nextPosition.FullDisplayCoordinate;
                                        break;
                                    }
                                    else
                                    {
                                        nextPosition = nextPosition.Plate.GetNextPosition(nextPosition);
                                        if (nextPosition == null)
                                        {
                                            noFreeSamplePositionLeft = true;
                                            AddErrorToken("NoFreeSamplePositionLeftError");
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Wells from the file are used only when the well column is within the file's
                    // width.
                    if (IsReadPositionsFromFileChecked)
                    {
                        if (ValidateColumnNumber(ReadSamplesFromFileTextBox))
                        {
                            try
                            {
                            // With a target plate chosen, the file's plate prefix is replaced by
                            // that plate's coordinate; for example, choosing "P3: Samples" turns
                            // "P1.B2" or "B2" into "P3.B2".
                            string plateForCoordinate = sample.Well;
                                if (!string.IsNullOrEmpty(_positionsFromFilePlate))
                                {
                                    // Only the part after the first '.' is kept as the well within
                                    // the plate.
                                    if (plateForCoordinate.Contains("."))
                                    {
                                        plateForCoordinate = plateForCoordinate.Substring(plateForCoordinate.IndexOf(".") + 1);
                                    }
                                    // The plate coordinate is the text before ':' in the entry
                                    // built by PositionsFromFilePlates.
                                    plateForCoordinate = PositionsFromFilePlate.Substring(0, PositionsFromFilePlate.IndexOf(":")) + "." + plateForCoordinate;
                                }
                                // The non-throwing lookup returns null for an unknown well, which
                                // becomes InvalidPositionFoundInFileError.
                                Position position = _applicationController.GetCurrentProject().Robot.BasePlate.GetPositionForWellNameNoEx(plateForCoordinate);

                                if (position == null)
                             {
                                    AddErrorToken("InvalidPositionFoundInFileError");
                                }
                                else if (!ValidatePositionIsEmptyOrSampleArea(position))
                                {
                                    AddErrorToken("TargetPositionsInUse");
                                }
                                else
                                {
                                samp2import.Well = plateForCoordinate;
                                    sample.Well = plateForCoordinate;
                                    // The same well assigned twice in one file is reported once
                                    // per extra occurrence, while the first one is recorded.
                                    if (wellStringDictionary.ContainsKey(plateForCoordinate))
                                    {
                                        AddErrorToken("DuplicateWellWithinFileError");
                                    }
                                    else
                                    {
                                        wellStringDictionary.Add(plateForCoordinate, "1");
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                AddErrorToken("InvalidPositionFoundInFileError");
                            }
                        }
                    }

                    // A second concentration check on the preview row; its token differs from the
                    // parse failure above.
                    if (!samp2import.ValidateConcentration())
                    {
                        AddErrorToken("InvalidConcentrationFoundError");
                    }

                    // now it is time for some validation
                    var validationSample = new Sample();
                    // A throwaway Sample carries the id and name so the project's validator can
                    // check them against existing samples.
                    validationSample.Id = sample.Id;
                    validationSample.DisplayName = sample.DisplayName;

                    // An empty id skips the id check here; the duplicate-key logic above handles
                    // the name and id empty case.
                    if (sample.Id != "")
                    {
                        IValidator validator = _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<Sample>();
                        validator.ShouldRegisterMessages = false;

                        ValidationMessage message = validator.ValidateProperty("id", sample.Id, validationSample);
                        if (message != null)
                        {
                            AddErrorToken("ExistingSampleIdFoundError");
                        }
                    }

                    // Name checks run only when names are imported.
                    if (IsImportSampleNameChecked)
                    {
                        IValidator validator = _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<Sample>();
                        validator.ShouldRegisterMessages = false;

                        ValidationMessage message = validator.ValidateProperty("displayname", sample.DisplayName, validationSample);
                        if (message != null)
                        {
                            // An empty name is reported like an empty id and name.
                            if (message.NotificationToken == Notification.PropertyCannotBeEmpty)
                            {
                                AddErrorToken("NameAndIdMustNotBeEmpty");
                            }
                            else
                            {
                                // Any other name problem is reported as an existing name only when
                                // the id check also returns a message.
                                message = validator.ValidateProperty("id", sample.Id, validationSample);
                                if (message != null)
                                {
                                    AddErrorToken("ExistingSampleNameFoundError");
                                }
                            }
                        }
                    }
                }

                // In a password-protected project samples may go only to positions that already
                // belong to a functional area; a well resolving to a position without one adds the
                // token.
                if (_applicationController.GetCurrentProject().IsPasswordProtected)
                {
                    var basePlate = _applicationController.GetCurrentProject().Robot.BasePlate;

                    foreach (var sampleImport in tempSamplesToImport)
                    {
                        try
                        {
                            // Wells without '.' carry no plate part and are not checked.
                            if (sampleImport.Well.Contains("."))
                            {
                                var position = basePlate.GetPositionForWellName(sampleImport.Well);
                                if (position != null && position.FunctionalArea == null)
                                    AddErrorToken("PasswordProtectedTemplate_NotAllowedToAddNewSamples");
                            }
                        }
                        catch (ArgumentException e)
                        {
                            // This specific lookup failure is skipped; other ArgumentExceptions go
                            // to the outer catch, which shows them in a dialog.
                            if (e.Message == "Invalid well name handed over. No '.' found.")
                                continue;
                            throw;
                        }
                    }
                }

                // The list and error are raised by name, then a null name refreshes every binding,
                // including the separator flags that raise nothing themselves.
                RaisePropertyChanged("ImportedSampleList");
                RaisePropertyChanged("Error");
                RaisePropertyChanged(null);
            }
            catch (Exception error)
            {
                // Unexpected failures are shown to the user instead of escaping into the calling
                // setter.
                _applicationController.ShowErrorMessageDialog(error.Message, error);
            }
        }

        /// <summary>
        /// Copies the separator and header choices onto the reader; tab, comma, semicolon and other
        /// are tested in that order, and an empty custom character leaves the Delimiter as it was.
        /// </summary>
        private void SetCSVReaderSeparatorChar(CsvImportReader reader)
        {
            if (IsTabSeparatorChecked)
            {
                reader.Delimiter = '\t';
            }
            else if (IsCommaSeparatorChecked)
            {
                reader.Delimiter = ',';
            }
            else if (IsSemicolonSeparatorChecked)
            {
                reader.Delimiter = ';';
            }
            else if (IsOtherSeparatorChecked && OtherSeparatorChar != null && OtherSeparatorChar.Count() > 0)
            {
                reader.Delimiter = OtherSeparatorChar[0];
            }
            // Every caller that needs different header handling overrides this after the call, as
            // FillCSVColumnHeadersArray does.
            reader.HasHeaders = IsFileHasHeadersChecked;
        }

        /// <summary>
        /// A position is usable when it belongs to no functional area, or to a sample area with no
        /// fluid transport and no groups.
        /// </summary>
        private bool ValidatePositionIsEmptyOrSampleArea(Position position)
        {
            if (position.FunctionalArea == null || (position.FunctionalArea is SampleArea && !position.HasFluidTransport && position.PositionGroups.Count == 0))
            {
                return true;
            }
            return false;
        }

        #region IDataErrorInfo Error Handling

        /// <summary>
        /// Per-property validation for IDataErrorInfo. It mirrors the checks in DoPreview but is
        /// computed on demand from current values, returning the translated message or an empty
        /// string; nothing is reported until a filename is set.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                    // Column checks here use _readerColumnCount, so their results follow the last
                    // preview.
                    if (!string.IsNullOrEmpty(ImportFilename))
                    {
                        switch (columnName)
                        {
                            case "OtherSeparatorChar" :
                                if (String.IsNullOrEmpty(OtherSeparatorChar) && IsOtherSeparatorChecked && !string.IsNullOrEmpty(ImportFilename))
                                {
                                    return ErrorStringForToken("NoSeparatorCharacterEnteredError");
                                }
                                break;
                        case "StartSamplesAtPosition":
                            // Repeats the start-position resolution from DoPreview so the box can
                            // show its own message.
                            Position startPosition = null;
                            if (IsAutoarrangeSamplesChecked && !String.IsNullOrEmpty(StartSamplesAtPosition))
                            {
                                try
                                {
                                    startPosition = _applicationController.GetCurrentProject().Robot.BasePlate.GetPositionForWellName(StartSamplesAtPosition);

                                    if (startPosition == null)
                                    {
                                        return ErrorStringForToken("InvalidStartPositionError");
                                    }
                                    else
                                    {
                                        if (!ValidatePositionIsEmptyOrSampleArea(startPosition))
                                        {
                                            return ErrorStringForToken("TargetPositionsInUse");
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    return ErrorStringForToken("InvalidStartPositionError");
                                }
                            }
                            break;
                        case "StartImportingFromRow" :
                            if (IsStartAtRowChecked)
                            {
                                if (String.IsNullOrEmpty(StartImportingFromRow))
                                {
                                    return ErrorStringForToken("NoIntegerAddedMustBeGreaterZeroError");
                                }
                                else if (!ValidateRowNumber(StartImportingFromRow))
                                {
                                    return ErrorStringForToken("InvalidRowEnteredError");
                                }
                            }
                            break;
                        case "ReadSamplesFromFileTextBox":
                            if (IsReadPositionsFromFileChecked)
                            {
                                if (String.IsNullOrEmpty(ReadSamplesFromFileTextBox))
                                {
                                    return ErrorStringForToken("NoWellPositionColumnEnteredError");
                                }
                                else if (!ValidateColumnNumber(ReadSamplesFromFileTextBox))
                                {
                                    return ErrorStringForToken("InvalidColumnEnteredError");
                                }
                            }
                            break;
                        case "SampleNameColumn":
                            if (IsImportSampleNameChecked)
                            {
                                if (String.IsNullOrEmpty(SampleNameColumn))
                                {
                                    return ErrorStringForToken("NoSampleNameColumnEnteredError");
                                }
                                else if (!ValidateColumnNumber(SampleNameColumn))
                                {
                                    return ErrorStringForToken("InvalidColumnEnteredError");
                                }
                                    }
                                break;
                            case "SampleIdColumn":
                                // As in DoPreview, the id column is validated regardless of any
                                // checkbox.
                                if(String.IsNullOrEmpty(SampleIdColumn))
                                {
                                    return ErrorStringForToken("NoSampleIdColumnEnteredError");
                                }
                                else if (!ValidateColumnNumber(SampleIdColumn))
                                {
                                    return ErrorStringForToken("InvalidColumnEnteredError");
                                }
                                break;
                            case "SampleConcentrationColumn":
                                if (IsImportConcentrationChecked)
                                {
                                    if (String.IsNullOrEmpty(SampleConcentrationColumn))
                                    {
                                        return ErrorStringForToken("NoSampleConcentrationColumnEnteredError");
                                    }
                                    else if (!ValidateColumnNumber(SampleConcentrationColumn))
                                    {
                                        return ErrorStringForToken("InvalidColumnEnteredError");
                                    }
                                }
                                break;
                        case "PlateIdColumn":
                            if (IsImportPlateIdChecked)
                            {
                            if (String.IsNullOrEmpty(PlateIdColumn))
                            {
                                return ErrorStringForToken("NoPlateIdColumnEnteredError");
                            }
                            else if (!ValidateColumnNumber(PlateIdColumn))
                            {
                                return ErrorStringForToken("InvalidColumnEnteredError");
                            }
                            }
                            break;
                        case "LimitImportCount":
                                if (IsLimitImportCountChecked)
                                {
                                    if (String.IsNullOrEmpty(LimitImportCount))
                                    {
                                        return ErrorStringForToken("NoLimitImportCountEnteredError");
                                    }
                                    else if (!ValidatePositiveInteger(LimitImportCount))
                                    {
                                        return ErrorStringForToken("InvalidLimitImportCountEnteredError");
                                    }
                                    
                                }
                                
                                break;
                        case "ImportRowsTextBox":
                            if (IsImportRowsChecked)
                            {
                                if (String.IsNullOrEmpty(ImportRowsTextBox))
                                {
                                    return ErrorStringForToken("NoRowRangeEnteredError");
                                }
                                else if (!ValidateRowRanges(ImportRowsTextBox))
                                {
                                    return ErrorStringForToken("InvalidRowEnteredError");
                                }
                                                                
                            }
                                break;
                        case "SampleGroupSeparatorCharacter":
                            char result;
                            // Any value that is not exactly one character fails, including ""
                            // stored by the setter.
                            bool parsed = char.TryParse(SampleGroupSeparatorCharacter, out result);
                            if(!parsed)
                            {
                                return ErrorStringForToken("InvalidSampleGroupDelimiter");
                            }
                            break;
                        default :
                                break;
                        }
                    }

                return string.Empty;
            }
        }

        /// <summary>
        /// Translates a token, falling back to the token itself when no text is found.
        /// </summary>
        public string ErrorStringForToken(string token)
        {
            return _moduleTexts.GetText(token, token);
        }

        /// <summary>
        /// Accepts integers from 1 to the row count of the last preview; for example, with 50 rows
        /// "51" fails, and non-numeric text fails through the catch.
        /// </summary>
        public bool ValidateRowNumber(string value)
        {
            try
            {
                int intValue = Convert.ToInt32(value);
                // Convert.ToInt32 turns a null string into 0, so null also fails this bound.
                if (intValue < 1 || intValue > _readerRowCount)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts integers from 1 to the column count of the last preview; before any successful
        /// read the count is 0 and every value fails.
        /// </summary>
        public bool ValidateColumnNumber(string value)
        {
            try
            {
                int intValue = Convert.ToInt32(value);
                if (intValue < 1 || intValue > _readerColumnCount)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True for integers of at least 1; "0", "-3", "abc" and values too large for Int32 give
        /// false.
        /// </summary>
        private bool ValidatePositiveInteger(string value)
        {
            try
            {
                int intValue = Convert.ToInt32(value);
                if (intValue < 1)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Validates one piece of a row list: a single row such as "5" or a range such as "3-8"
        /// whose start is not after its end.
        /// </summary>
        private bool ValidateRowRange(string value)
        {
            try
            {
                string[] values = value.Split('-');
                // "1-2-3" splits into three parts and fails; "-3" gives an empty first part, which
                // fails conversion.
                if (values.Length > 2)
                {
                    return false;
                }
                else if (values.Length == 1)
                {
                    return ValidateRowNumber(value);
                }
                else
                {
                    if (ValidateRowNumber(values[0]) && ValidateRowNumber(values[1]))
                    {
                        return (Int32.Parse(values[0]) <= Int32.Parse(values[1]));
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Validates the whole row list: spaces are removed, then each comma-separated piece must
        /// pass ValidateRowRange; a trailing comma leaves an empty piece and fails.
        /// </summary>
        private bool ValidateRowRanges(string value)
        {
            try
            {
                // Removing spaces lets "1 - 3" count as "1-3".
                value = value.Replace(" ", "");
                string[] ranges = value.Split(',');
                foreach (string range in ranges)
                {
                    if (!ValidateRowRange(range))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds one row or an inclusive range to importRows, skipping rows already present; for
        /// example, "2-4" after "3" adds 2 and 4.
        /// </summary>
        public void ImportRowsArea(string value, ref List<int> importRows)
        {
            try
            {
                // Expects input already validated by ValidateRowRanges; malformed text is ignored
                // by the empty catch.
                string[] ranges = value.Split('-');

                if (ranges.Length == 1)
                {
                    if (!importRows.Contains(Int32.Parse(value)))
                    {
                        importRows.Add(Int32.Parse(value));
                    }
                }
                else
                {
                    // Both bounds are inclusive, so "3-5" adds 3, 4 and 5.
                    for (int i = Int32.Parse(ranges[0]); i <= Int32.Parse(ranges[1]); i++)
                    {
                        if (!importRows.Contains(i))
                        {
                            importRows.Add(i);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A parse failure leaves the list as it was, keeping the rows added so far.
                ;
            }
        }

        /// <summary>
        /// Expands a row list such as "7, 1-3" into 7, 1, 2, 3, keeping the typed order and
        /// dropping duplicates.
        /// </summary>
        public List<int> ImportRowsAreas(string value)
        {
            List<int> importRows = new List<int>();
            try
            {
                // Spaces are removed as in ValidateRowRanges so both parse the same text.
                value = value.Replace(" ", "");
                string[] areas = value.Split(',');

                foreach (string area in areas)
                {
                    ImportRowsArea(area, ref importRows);
                }
            }
            catch (Exception)
            {
                ;
            }
            return importRows;
        }

        /// <summary>
        /// Joins the translated messages of all current tokens with newlines, or returns an empty
        /// string; a failure is shown in a dialog and its message is returned.
        /// </summary>
        public string Error
        {
            get
            {
                try
                {
                    if (_errorTokens.Count < 1)
                    {
                        return string.Empty;
                    }
                    List<string> errorStrings = new List<string>();
                    foreach (string errorToken in _errorTokens)
                    {
                        errorStrings.Add(_moduleTexts.GetText(errorToken, errorToken));
                    }
                    return string.Join("\n", errorStrings);
                }
                catch (Exception error)
                {
                    _applicationController.ShowErrorMessageDialog(error.Message, error);
                    return error.Message;
                }
            }
        }

        /// <summary>
        /// Joins the translated positioning hints in the same way as Error; the list holds at most
        /// one token.
        /// </summary>
        public string Notifications
        {
            get
            {
                try
                {
                    if (_notificationTokens.Count < 1)
                    {
                        return string.Empty;
                    }
                    List<string> notificationStrings = new List<string>();
                    foreach (string notificationToken in _notificationTokens)
                    {
                        notificationStrings.Add(_moduleTexts.GetText(notificationToken, notificationToken));
                    }
                    return string.Join("\n", notificationStrings);
                }
                catch (Exception error)
                {
                    _applicationController.ShowErrorMessageDialog(error.Message, error);
                    return error.Message;
                }
            }
        }
        #endregion

         /// <summary>
         /// Samples from the last successful preview read, with wells and groups as DoPreview set
         /// them.
         /// </summary>
         public ReadOnlyCollection<SampleImport> SamplesToImport
         {
             get
             {
                 return _samplesToImport.AsReadOnly();
             }
         }

        /// <summary>
        /// Closes the dialog through its view.
        /// </summary>
        public void Close()
        {
            ViewCore.Close();
        }
    }
}
