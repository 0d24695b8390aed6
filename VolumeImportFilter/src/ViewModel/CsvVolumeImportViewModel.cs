/*
 * Drives the CSV volume import dialog, which collects a file name, a delimiter, an
 * absolute-or-percentage volume mode and a target plate. Nearly every setter that changes one of
 * these calls ImportFile. ImportFile copies the current choices into the shared
 * CsvVolumeImportFilter, reads the file and turns the result's error tokens into translated text.
 * ImportFilter must be assigned before any such setter runs while an existing file name is set.
 * ShowDialog loads the filter's settings and Close saves them, then closes the view and disposes
 * this object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using VolumeImportFilter.Interface;
using VolumeImportFilter.ViewModel.ApplicationCommands;

namespace VolumeImportFilter.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CsvVolumeImportViewModel : ViewModel<ICsvVolumeImportView>, IDisposable
    {
        private IApplicationController _applicationController;
        /// <summary>
        /// Translates the error tokens in ImportFile and supplies the label of the first plate
        /// entry.
        /// </summary>
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "CsvVolumeImportViewModel");
        private CsvVolumeImportFilter _importFilter;
        private bool _isDisposed;
        private String _importFilename;
        private bool _isUserdefinedChecked;
        /// <summary>
        /// Starts empty, so switching to user-defined mode before anything is typed uses a space as
        /// the delimiter.
        /// </summary>
        private String _userdefinedDelimiter = String.Empty;
        private String _importErrors = "";
        /// <summary>
        /// Semicolon is the starting delimiter, so IsSemicolonChecked reads true until another
        /// choice is made.
        /// </summary>
        private Char _delimiter = ';';
        private bool _hasErrors;
        private bool _isAbsoluteVoluminaChecked;
        private ObservableCollection<PlateSelectionTypeViewModel> _plateSelectionTypeViewModels = new ObservableCollection<PlateSelectionTypeViewModel>();
        private PlateSelectionTypeViewModel _selectedPlateSelectionTypeViewModel;

        public ICommand SelectFileCommand { get; set; }
        public ICommand AbortCommand { get; set; }
        public ICommand ImportCommand { get; set; }

        [ImportingConstructor]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Is disposed when window is closed.")]
        public CsvVolumeImportViewModel(ICsvVolumeImportView view, IApplicationController applicationController)
            : base(view)
        {
            _applicationController = applicationController;
            SelectFileCommand = new SelectImportFileAppCmd(_applicationController, this);
            AbortCommand = new AbortAppCmd(applicationController, this);
            ImportCommand = new ImportAppCmd(applicationController, this);

            // The entry wrapping null means the plate comes from the import file. It is selected
            // by default, and ImportFile then passes a null TargetPositionPlate.
            PlateSelectionTypeViewModel plateImportFileSelectionType = new PlateSelectionTypeViewModel(null);
            plateImportFileSelectionType.PlateFromImportFileText = _moduleTexts.GetText("plateFromImportFileTxt", "Plate from import file");
            _plateSelectionTypeViewModels.Add(plateImportFileSelectionType);
            _selectedPlateSelectionTypeViewModel = plateImportFileSelectionType;

            // Only FluidPlate instances on the current project's robot base plate are offered as
            // targets, listed after the import-file entry.
            foreach (Plate plate in _applicationController.GetCurrentProject().Robot.BasePlate.Plates)
            {
                if (plate is FluidPlate)
                {
                    PlateSelectionTypeViewModel selectionType = new PlateSelectionTypeViewModel(plate);
                    _plateSelectionTypeViewModels.Add(selectionType);
                }
            }
        }

        /// <summary>
        /// A new selection re-runs the import, so the shown errors match the chosen target plate.
        /// </summary>
        public PlateSelectionTypeViewModel SelectedPlateSelectionType
        {
            set
            {
                if (_selectedPlateSelectionTypeViewModel == value) return;
                _selectedPlateSelectionTypeViewModel = value;
                RaisePropertyChanged("SelectedPlateSelectionType");
                ImportFile();
            }
            get { return _selectedPlateSelectionTypeViewModel; }
        }

        public ObservableCollection<PlateSelectionTypeViewModel> PlateSelectionTypes
        {
            get { return _plateSelectionTypeViewModels; }
        }

        /// <summary>
        /// Choosing a different file imports it at once. Setting the same name again does nothing.
        /// </summary>
        public String ImportFilename
        {
            set
            {
                if (_importFilename == value) return;
                _importFilename = value;
                RaisePropertyChanged("ImportFilename");
                ImportFile();
            }
            get { return _importFilename; }
        }

        /// <summary>
        /// Acts as a radio button: setting false is ignored, because a box is cleared when another
        /// one is set true. The getter returns false while user-defined mode is on, even if the
        /// delimiter matches, e.g. typing ";" as a user-defined delimiter leaves IsSemicolonChecked
        /// false.
        /// </summary>
        public Boolean IsTabulatorChecked
        {
            set
            {
                if (value)
                {
                    _delimiter = '\t';
                    // When user-defined mode was on, this call already refreshes and imports (with
                    // the tab set just above), so the import runs once there and again below.
                    IsUserdefinedChecked = false;
                    RefreshDelimiters();
                    ImportFile();
                }
            }
            get
            {
                if (_isUserdefinedChecked) return false;
                if (_delimiter == '\t') return true;
                return false;
            }
        }

        public Boolean IsCommaChecked
        {
            set
            {
                if (value)
                {
                    IsUserdefinedChecked = false;
                    _delimiter = ',';
                    RefreshDelimiters();
                    ImportFile();
                }
            }
            get
            {
                if (_isUserdefinedChecked) return false;
                if (_delimiter == ',') return true;
                return false;
            }
        }

        public Boolean IsSemicolonChecked
        {
            set
            {
                if (value)
                {
                    IsUserdefinedChecked = false;
                    _delimiter = ';';
                    RefreshDelimiters();
                    ImportFile();
                }
            }
            get
            {
                if (_isUserdefinedChecked) return false;
                if (_delimiter == ';') return true;
                return false;
            }
        }

        /// <summary>
        /// Turning this on takes the first character of the user text as the delimiter. Turning it
        /// off keeps the current delimiter until a fixed choice sets one.
        /// </summary>
        public Boolean IsUserdefinedChecked
        {
            set
            {
                if (_isUserdefinedChecked == value) return;
                _isUserdefinedChecked = value;
                if (_isUserdefinedChecked)
                {
                    // For example, "|x" gives '|' and "" gives ' '.
                    if (UserdefinedDelimiter.Length > 0)
                        _delimiter = UserdefinedDelimiter[0];
                    else
                        _delimiter = ' ';
                }
                RefreshDelimiters();
                ImportFile();
            }
            get { return _isUserdefinedChecked; }
        }

        /// <summary>
        /// Typing a delimiter switches to user-defined mode, and only its first character is used.
        /// </summary>
        public String UserdefinedDelimiter
        {
            set
            {
                if (_userdefinedDelimiter == value) return;
                _userdefinedDelimiter = value;
                // If the mode was already on, this setter returns early, so the delimiter is set
                // again just below in either case.
                IsUserdefinedChecked = true;
                if (UserdefinedDelimiter.Length > 0)
                    _delimiter = UserdefinedDelimiter[0];
                else
                    _delimiter = ' ';
                ImportFile();
            }
            get { return _userdefinedDelimiter; }
        }

        public String ImportErrors
        {
            set
            {
                if (_importErrors == value) return;
                _importErrors = value;
                RaisePropertyChanged("ImportErrors");
            }
            get { return _importErrors; }
        }

        /// <summary>
        /// Assigned from outside. ImportFile dereferences it once a file exists.
        /// </summary>
        public CsvVolumeImportFilter ImportFilter
        {
            set { _importFilter = value; }
            get { return _importFilter; }
        }

        /// <summary>
        /// Settings are loaded before the modal dialog opens. The call blocks until the window
        /// closes.
        /// </summary>
        public void ShowDialog(object owner)
        {
            if (_importFilter != null) _importFilter.LoadSettings();
            ViewCore.ShowDialog(owner);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Saves the settings, closes the view, then disposes, so this instance is not meant to be
        /// reused after Close.
        /// </summary>
        public void Close()
        {
            if (_importFilter != null) _importFilter.SaveSettings();
            ViewCore.Close();
            Dispose();
        }

        /// <summary>
        /// Set by ImportFile. Raises no change notification.
        /// </summary>
        public bool HasErrors
        {
            get { return _hasErrors; }
            set { _hasErrors = value; }
        }

        /// <summary>
        /// Writing this sets the field directly, without refreshing the radio buttons or importing.
        /// </summary>
        public char Delimiter
        {
            get { return _delimiter; }
            set { _delimiter = value; }
        }

        public Boolean IsAbsolutVoluminaChecked
        {
            get { return _isAbsoluteVoluminaChecked; }
            set
            {
                if (_isAbsoluteVoluminaChecked == value) return;
                _isAbsoluteVoluminaChecked = value;
                ImportFile();
            }
        }

        /// <summary>
        /// Mirrors the absolute flag. For example, with absolute true, setting this true clears
        /// absolute and imports. With absolute already false, setting it true returns early.
        /// </summary>
        public Boolean IsPercentagedVoluminaChecked
        {
            get { return !_isAbsoluteVoluminaChecked; }
            set
            {
                if (_isAbsoluteVoluminaChecked != value) return;
                _isAbsoluteVoluminaChecked = !value;
                ImportFile();
            }
        }

        /// <summary>
        /// Managed references and the plate entries are released only on an explicit call. The flag
        /// makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool isCalledExplicitely)
        {
            if (!_isDisposed)
            {
                if (isCalledExplicitely)
                {
                    if (_plateSelectionTypeViewModels != null)
                    {
                        foreach (PlateSelectionTypeViewModel plateSelectionTypeViewModel in _plateSelectionTypeViewModels)
                        {
                            // This includes the first entry, which wraps null.
                            plateSelectionTypeViewModel.Dispose();
                        }
                    }
                    _applicationController = null;
                    _importFilter = null;
                    _moduleTexts = null;
                    SelectFileCommand = null;
                    AbortCommand = null;
                    ImportCommand = null;
                    _selectedPlateSelectionTypeViewModel= null;
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        /// All four are raised so every bound option re-reads its state after any delimiter change.
        /// </summary>
        private void RefreshDelimiters()
        {
            RaisePropertyChanged("IsUserdefinedChecked");
            RaisePropertyChanged("IsSemicolonChecked");
            RaisePropertyChanged("IsCommaChecked");
            RaisePropertyChanged("IsTabulatorChecked");
        }

        private void ImportFile()
        {
            try
            {
                // File.Exists is false for a null or missing name, so nothing is imported before a
                // file is chosen. This path still runs the finally block.
                if (!File.Exists(_importFilename)) return;

                // Concatenation turns the char into a one-character string.
                _importFilter.Delimiter = _delimiter + "";
                _importFilter.IsVolumeAbsolute = IsAbsolutVoluminaChecked;
                // The import-file entry wraps null, so no target plate is passed in that case.
                _importFilter.TargetPositionPlate = SelectedPlateSelectionType.WrappedObject as Plate;
                Mouse.OverrideCursor = Cursors.Wait;
                VolumeImportResult result = _importFilter.ReadFile(_importFilename);
                if (!result.IsValid)
                {
                    List<String> errorTexts = new List<string>();
                    foreach (String errorToken in result.ErrorTokens)
                    {
                        // An untranslated token is shown as the token itself.
                        errorTexts.Add(_moduleTexts.GetText(errorToken, errorToken));
                    }
                    // The messages are joined into one newline-separated block for display.
                    ImportErrors = String.Join("\n", errorTexts);
                    HasErrors = true;
                }
                else
                {
                    ImportErrors = String.Empty;
                    HasErrors = false;
                }
            }
            catch (Exception e)
            {
                // Any failure, including from ReadFile, is shown in a dialog instead of escaping
                // the property setter. ImportErrors and HasErrors keep their previous values.
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
            finally
            {
                // Resets the wait cursor after success, error or early return.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
