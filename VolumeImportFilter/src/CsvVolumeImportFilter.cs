/*
 * Reads a delimited text file in which each row names a target well and the volumes to move into
 * it from named sources, and turns it into an undoable change of the current project. The filter
 * is exported through MEF. ShowDialog creates the view model and points it back at this instance,
 * and the view model's commands then call ReadFile to build a VolumeImportResult and Import to
 * apply it. Delimiter and IsVolumeAbsolute are the shared state that decides how ReadFile splits
 * columns and reads values. LoadSettings and SaveSettings move these values between the registry
 * and the view model, so both need ShowDialog to have set the view model first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;

using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;

using Draviza.Piro.AppController;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.Domain;

using LumenWorks.Framework.IO.Csv;

using Microsoft.Win32;

using VolumeImportFilter.Interface;
using VolumeImportFilter.UndoableCommands;
using VolumeImportFilter.ViewModel;

namespace VolumeImportFilter
{
    [Export(typeof(IImportFilter))]
    public class CsvVolumeImportFilter : IVolumeImportFilter, IImportFilter
    {
        #region private Members

        /// <summary>
        /// Texts are looked up under module "Piro" / "VolumeImportFilter". FilterName falls back to
        /// the English text given there when no translation exists.
        /// </summary>
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "VolumeImportFilter");

        /// <summary>
        /// Holds the runtime types a target well's existing content may have. ReadFile checks it
        /// with List.Contains on GetType(), so only Mix itself passes, not a subtype.
        /// </summary>
        private readonly List<Type> _validTargetContentTypes = new List<Type>();
        /// <summary>
        /// Holds the interface ITransportSource. ReadFile compares source content types against it
        /// through ContainsType rather than Contains.
        /// </summary>
        private readonly List<Type> _validSourceContentTypes = new List<Type>();

        private bool _isVolumeAbsolute;
        private IApplicationController _applicationController;
        private CsvVolumeImportViewModel _viewModel;
        private Plate _targetPositionPlate;
        private Logger _logger;

        /// <summary>
        /// Only the first character is handed to the CSV reader and to the view model, so a stored
        /// value such as "||" splits on '|'. It stays a semicolon unless LoadSettings finds a
        /// registry value.
        /// </summary>
        private string _delimiter = ";";

        #endregion private Members

        #region Constructor

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="applicationController">MEF import for ApplicationController</param>
        [ImportingConstructor]
        public CsvVolumeImportFilter(IApplicationController applicationController)
        {
            _applicationController = applicationController;

            // These lists fix the accepted types once: a target well may be empty or hold a Mix,
            // and each source column must name ITransportSource content.
            _validTargetContentTypes.Add(typeof(Mix));
            _validSourceContentTypes.Add(typeof(ITransportSource));

            _logger = new Logger(this, "CsvVolumeImportFilter");
        }

        #endregion Constructor

        #region IImportFilter

        /// <summary>
        /// Indicates the name of the importfilter that is shown in the menu
        /// </summary>
        public string FilterName
        {
            get { return _moduleTexts.GetText("CSVVolumeImportFilter", "CSV import"); }
        }

        /// <summary>
        /// Shortcut of the import filter
        /// </summary>
        public string FilterShortcut
        {
            get { return ""; }
        }

        /// <summary>
        /// Indicates the type of the import
        /// </summary>
        public ImportFilterType FilterType
        {
            get { return ImportFilterType.StandardVolumeImport; }
        }

        /// <summary>
        /// Gives the path to the filters image
        /// </summary>
        public string ImageSource
        {
            get
            {
                // AbsolutePath keeps only the path part of the pack URI and drops its scheme and
                // authority.
                return new Uri("pack://application:,,,/StandardImportFilters;component/TextImportFilter/Icons/csv_icon.png", UriKind.RelativeOrAbsolute).AbsolutePath;
            }
        }

        public Plate TargetPositionPlate
        {
            get { return _targetPositionPlate; }
            set { _targetPositionPlate = value; }
        }

        /// <summary>
        /// Shows the dialog for the import
        /// </summary>
        public void ShowDialog(object owner)
        {
            var context = ApplicationContext.Context();
            // In ItestMode no dialog is shown and _viewModel is left as it was.
            if (context.ItestMode == true) return;

            //Create the view model.
            _viewModel = context.CompositionContainer.GetExportedValue<CsvVolumeImportViewModel>();
            // This back reference lets the view model's commands call ReadFile and Import on this
            // filter.
            _viewModel.ImportFilter = this;

            _viewModel.ShowDialog(owner);
        }

        /// <summary>
        /// Saves the current options into the registry
        /// </summary>
        public void SaveSettings()
        {
            // CreateSubKey opens the per-user key, or creates it on the first save, under the
            // branding's registry root.
            RegistryKey rkApp = Registry.CurrentUser.CreateSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\CsvVolumeImportFilter");
            
            // A user-defined delimiter is stored as its full string; otherwise the view model's
            // selected delimiter is written. Both go into the same Delimiter value, which
            // LoadSettings reads back.
            if (_viewModel.IsUserdefinedChecked)
                rkApp.SetValue("Delimiter", _viewModel.UserdefinedDelimiter, RegistryValueKind.String);
            else
                rkApp.SetValue("Delimiter", _viewModel.Delimiter, RegistryValueKind.String);

            // The flags are stored as DWORD 1 or 0, and LoadSettings treats only "1" as true.
            rkApp.SetValue("IsUserdefinedDelimiterChecked", _viewModel.IsUserdefinedChecked ? 1 : 0, RegistryValueKind.DWord);
            rkApp.SetValue("IsAbsoluteVoluminaChecked", _viewModel.IsAbsolutVoluminaChecked ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Loads the last options from the registry
        /// </summary>
        public void LoadSettings()
        {
            // OpenSubKey returns null when nothing has been saved yet. In that case the filter and
            // the view model keep their current values.
            RegistryKey rkApp = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\CsvVolumeImportFilter");
            
            if (rkApp != null)
            {
                // Missing values fall back to ";" and to 0, which means false.
                Delimiter = rkApp.GetValue("Delimiter", ";").ToString();
                IsVolumeAbsolute = rkApp.GetValue("IsAbsoluteVoluminaChecked", 0).ToString() == "1";
                bool isDelimiterUserdefined = rkApp.GetValue("IsUserdefinedDelimiterChecked", 0).ToString() == "1";
                _viewModel.IsAbsolutVoluminaChecked = IsVolumeAbsolute;
                // The view model gets only the first character. The full string goes to
                // UserdefinedDelimiter only when the user-defined option was saved as checked.
                _viewModel.Delimiter = Delimiter[0];
                _viewModel.IsUserdefinedChecked = isDelimiterUserdefined;

                if (isDelimiterUserdefined)
                    _viewModel.UserdefinedDelimiter = Delimiter;
            }
        }

        /// <summary>
        /// Imports the chosen file into the application. Creates a new undoable command.
        /// </summary>
        public void Import(VolumeImportResult importResult)
        {
            // The whole import runs as one command through the undo manager, so it is recorded as
            // a single step whose undo and redo replay the sub-commands it collected.
            VolumeImportUCmd importUCmd = new VolumeImportUCmd(_applicationController, importResult);
            CUndoManager.GetInstance().Execute(importUCmd);
        }

        #endregion IImportFilter

        /// <summary>
        /// Gets or sets a value indicating how a column is delimited in a CSV file.
        /// </summary>
        public string Delimiter
        {
            get { return _delimiter; }
            set { _delimiter = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the volume value of a column in percentage or absolute.
        /// If <c>true</c> means that the value is absolute.
        /// </summary>
        public bool IsVolumeAbsolute
        {
            get { return _isVolumeAbsolute; }
            set { _isVolumeAbsolute = value; }
        }

        /// <summary>
        /// Reads out the selected file
        /// </summary>
        /// <returns>Returns the results of reading in the file</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "I think it's ok so.")]
        public VolumeImportResult ReadFile(string fileName)
        {
            // Errors are collected as tokens in the result rather than thrown. Most checks return
            // at once and leave compositions from earlier rows in the result; the percentage
            // checks add a token and keep reading.
            VolumeImportResult result = new VolumeImportResult();
            _logger.Info("CurrentProject: " + _applicationController.GetCurrentProject());
            _logger.Info("Robot: " + _applicationController.GetCurrentProject().Robot);

            // Every position in column 0 is resolved against the robot's base plate.
            var basePlate = _applicationController.GetCurrentProject().Robot.BasePlate;
            var currentProject = _applicationController.GetCurrentProject();
            _logger.Info("BasePlate: " + basePlate);
            _logger.Info("Delimiter: " + Delimiter);
            _logger.Info("FileName: " + fileName);

            //Open the file for reading
            using (TextReader textReader = new StreamReader(fileName))
            {
                _logger.Info("textReader instance: " + textReader.ToString());
                // The reader is created with headers on, so the first line supplies the source
                // names. Columns are split on the first character of Delimiter.
                using (CsvReader csvReader = new CsvReader(textReader, true, Delimiter[0]))
                {
                    _logger.Info("csvReader instance: " + csvReader.ToString());

                    // Absolute mode needs the target column plus at least one volume column.
                    // Percentage mode also needs a last column holding the row's total volume,
                    // which makes three.
                    if (IsVolumeAbsolute && csvReader.FieldCount < 2)
                    {
                        result.AddErrorToken("invalidColumnCount");
                        return result;
                    }

                    if (!IsVolumeAbsolute && csvReader.FieldCount < 3)
                    {
                        result.AddErrorToken("invalidColumnCount");
                        return result;
                    }

                    int lineNr = 0;
                    string[] fieldHeaders = new string[csvReader.FieldCount];
                    // This is the index of the last source column. For headers Target;A;B;Total in
                    // percentage mode, FieldCount is 4 and the index becomes 2, so columns 1 and 2
                    // are sources and column 3 is read only as the total.
                    int localVolumeIndex = csvReader.FieldCount - 1;

                    if (!csvReader.HasHeaders)
                    {
                        result.AddErrorToken("noColumnHeaders");
                        return result;
                    }
                    else
                    {
                        if (!IsVolumeAbsolute)
                            localVolumeIndex -= 1;
                    }

                    _logger.Info("Before csvReader.GetFieldHeaders()...");
                    fieldHeaders = csvReader.GetFieldHeaders();
                    _logger.Info("After csvReader.GetFieldHeaders()...");
                    _logger.Info("Columns to process: " + localVolumeIndex);
                    while (csvReader.ReadNextRecord())
                    {
                        VolumeImportComposition currentComposition = null;
                        double percentageSum = 0.0;

                        // Column 0 always runs first and either builds the row's composition or
                        // ends the read, so each later column has a composition to add to.
                        for (int i = 0; i <= localVolumeIndex; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    // Check if there is a target plate ID (TargetPositionPlate)
                                    Position position = null;
                                    // Without a target plate, the cell must be a full global
                                    // display coordinate. With one, the cell's plate part is
                                    // replaced: "A1" and "P1.A1" with target plate "P3" both
                                    // resolve to "P3.A1", and anything after a second dot is
                                    // dropped.
                                    if (TargetPositionPlate == null)
                                        position = basePlate.GetPositionForGlobalDisplayCoordinate(csvReader[i]);
                                    else
                                    {
                                        string positionFromFile = csvReader[i];
                                        string[] plateSplit = positionFromFile.Split('.');
                                        if (plateSplit.Length == 1)
                                            position = basePlate.GetPositionForGlobalDisplayCoordinate(TargetPositionPlate.DisplayCoordinate + "." + positionFromFile);
                                        else if (plateSplit.Length > 1)
                                            position = basePlate.GetPositionForGlobalDisplayCoordinate(TargetPositionPlate.DisplayCoordinate + "." + plateSplit[1]);
                                    }

                                    if (position == null)
                                    {
                                        result.AddErrorToken("targetPositionNotFound");
                                        return result;
                                    }

                                    // The position must hold a well. Existing content must be
                                    // exactly a Mix; an empty well is accepted and later filled
                                    // with a new mix, unless the project is password protected.
                                    if (position.Allocation as Well == null)
                                    {
                                        result.AddErrorToken("invalidTargetPosition");
                                        return result;
                                    }

                                    if ((position.Allocation as Well).Content != null && !_validTargetContentTypes.Contains((position.Allocation as Well).Content.GetType()))                               
                                    {
                                        result.AddErrorToken("invalidTargetPosition");
                                        return result;
                                    }

                                    if (_applicationController.GetCurrentProject().IsPasswordProtected && (position.Allocation as Well).Content == null)
                                    {
                                        result.AddErrorToken("passwordProtectedTemplate_UnableToCreateMix");
                                        return result;
                                    }

                                    currentComposition = new VolumeImportComposition(position);

                                    break;

                                default:
                                    int partVolumeNano;

                                    // Number parse errors from either mode become the
                                    // invalidImportFormat token. Other exceptions propagate to the
                                    // caller.
                                    try
                                    {
                                    if (!IsVolumeAbsolute)
                                    {
                                        // The total is read again from the last column for each
                                        // source column. For example, a total of "10" gives 10000
                                        // and a cell of "40" gives 40.0, so the part is 10000 × 40
                                        // / 100 = 4000.
                                        int rowVolumeNano = ParseVolumeStringToNano(csvReader[csvReader.FieldCount-1]);

                                        double percentValue = ParsePercentageString(csvReader[i]);
                                        percentageSum += percentValue;

                                        // A value above 100 adds a token, but it still counts
                                        // toward the sum and the part volume.
                                        if (percentValue > 100.0)
                                        {
                                            result.AddErrorToken("invalidPercentage");
                                        }

                                        // Math.Abs turns a negative percentage into a positive
                                        // volume, and the cast truncates toward zero.
                                        partVolumeNano = (int)Math.Abs((rowVolumeNano * percentValue) / 100);
                                        _logger.Info("partVolumeNano: " + partVolumeNano);
                                    }
                                    else
                                    {
                                        partVolumeNano = ParseVolumeStringToNano(csvReader[i]);
                                    }
                                    }
                                    catch (FormatException)
                                    {
                                        result.AddErrorToken("invalidImportFormat");
                                        return result;
                                    }

                                    // The column header is the source's name, which is looked up
                                    // in the current project.
                                    string sourceIdentifier = fieldHeaders[i];

                                    Content sourceContent = currentProject.GetContentForName(sourceIdentifier);
                                    if (sourceContent == null)
                                    {
                                        result.AddErrorToken("sourceIdentifierNotFound");
                                        return result;
                                    }

                                    if (!_validSourceContentTypes.ContainsType(sourceContent.GetType()))
                                    {
                                        result.AddErrorToken("invalidSourceType");
                                        return result;
                                    }

                                    if (currentComposition == null)
                                    {
                                        result.AddErrorToken("invalidImportFormat");
                                        return result;
                                    }

                                    currentComposition.AddSourceContent(sourceContent, partVolumeNano);
                                    // The composition is stored only after its last source column,
                                    // so a row that fails part-way adds nothing.
                                    if (i == localVolumeIndex)
                                    {
                                        result.AddComposition(currentComposition);
                                    }
                                    break;
                            }
                        }

                        // A row's percentages must add up to 100 within DoubleHelpers.Epsilon. The
                        // token appears once however many rows fail, because the result keeps its
                        // tokens in a set.
                        if (!IsVolumeAbsolute && Math.Abs(percentageSum - 100.0) > DoubleHelpers.Epsilon)
                            result.AddErrorToken("invalidRowPercentage");

                        lineNr++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a csv column string to an internal volume
        /// </summary>
        /// <param name="volume">Column String</param>
        /// <returns>Internal volume value</returns>
        private int ParseVolumeStringToNano(string volume)
        {
            // Commas become points and the text is parsed with en-US rules, so "1,5" and "1.5"
            // both give 1500 after scaling by 1000. The sign is dropped and any remaining fraction
            // is truncated.
            volume = volume.Replace(",", ".");
            return (int)Math.Abs(double.Parse(volume, new CultureInfo("en-US")) * 1000);
        }

        private double ParsePercentageString(string percent)
        {
            // Commas are handled as for volumes, but there is no scaling or sign removal. A
            // FormatException reaches ReadFile's catch.
            percent = percent.Replace(",", ".");
            return double.Parse(percent, new CultureInfo("en-US"));
        }
    }
}
