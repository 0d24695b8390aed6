/*
 * Loads and checks the samples for one vessel row of an import grid. A barcode or a storage file
 * name picks a tab-delimited, code page 1252 CSV file under the parent's SampleDataLocation.
 * GetSamplesToImport reads that file through the parent filter's CsvImportReader, rewrites each
 * well into a base-plate well name and collects problems as error tokens. Error turns those tokens
 * into localized text, and the IDataErrorInfo indexer returns it for "Info". For a storage import,
 * _currentPlate must first be set by StorageImportFileName or ArrestorInfo, because its arrestor
 * coordinate becomes the prefix of every well.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Waf.Foundation;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.ImportFilters;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.ImportFilters.Reader;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;
using LumenWorks.Framework.IO.Csv;
using Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel;

namespace Draviza.Piro.StandardImportFilters.Common.ViewModel
{
    public class VesselsItemViewModel : Model, IDataErrorInfo 
    {
        #region Attributes

        /// <summary>
        /// Distinct error tokens kept in insertion order, because AddErrorToken skips repeats; each
        /// update clears them first, so Error describes only the latest file.
        /// </summary>
        private List<string> _errorTokens = new List<string>();
        private string _barcode;
        private string _storageImportFileName;
        private string _arrestorInfo;
        private EasyMAGImportViewModel _parent;
        private IApplicationController _applicationController;
        /// <summary>
        /// Column count of the last file read; it is the upper bound for ValidateColumnNumber, and
        /// while it is 0 every column number is rejected.
        /// </summary>
        private int _readerColumnCount;
        /// <summary>
        /// Samples from the last read; stays null until a non-empty barcode or storage file name
        /// has been processed.
        /// </summary>
        private ReadOnlyCollection<SampleImport> _sampleImport;
        /// <summary>
        /// Concentrations are parsed with this culture, so "1.5" reads as one and a half whatever
        /// the user's culture is.
        /// </summary>
        private readonly CultureInfo _enCulture = new CultureInfo("en-us");
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "EasyMAGImportViewModel");
        /// <summary>
        /// Plate picked from the plate id in the storage file name or from the typed arrestor
        /// coordinate; its ParentArrestor.DisplayCoordinate prefixes wells in storage imports.
        /// </summary>
        private Plate _currentPlate;
        /// <summary>
        /// Starts read-only; it becomes editable when no plate is found or the target positions are
        /// taken, so the user can enter an arrestor.
        /// </summary>
        private bool _isArrestorReadOnly = true;

        #endregion

        #region Constructors

        /// <summary>
        /// The parent supplies SampleDataLocation, SampleImportFilter, ValidateBarcode and
        /// ErrorStringForToken; appCtrl gives access to the current project and the error dialog.
        /// </summary>
        public VesselsItemViewModel(EasyMAGImportViewModel parent, IApplicationController appCtrl)
        {
            _parent = parent;
            _applicationController = appCtrl;
        }

        #endregion

        #region Properties

        public string Barcode
        {
            get { return _barcode; }
            set
            {
                // Setting the same barcode again does not re-read the file; note that the setter
                // itself raises no notification, because UpdateFromBarcode raises "Barcode".
                if (_barcode == value) return;
                _barcode = value;
                UpdateFromBarcode();
            }
        }

        /// <summary>
        /// Update from manually entered barcode
        /// </summary>
        public void UpdateFromBarcode()
        {
            // Tokens are cleared even when the barcode is empty, so a cleared barcode also clears
            // its old errors.
            _errorTokens.Clear();
            if (!string.IsNullOrEmpty(_barcode))
            {
                // A barcode "12345" resolves to "12345.csv" inside SampleDataLocation, joined with
                // a backslash.
                File = _barcode + ".csv";
                _sampleImport = GetSamplesToImport(_parent.SampleDataLocation + "\\" + File);

                // Any token, including non-fatal ones such as TargetPositionsInUse, makes Info
                // show failure; otherwise it shows, for example, "24 samples".
                if (Error == string.Empty)
                    Info = SampleImport.Count + " " + _moduleTexts.GetText("samples", "samples");
                else
                    Info = _moduleTexts.GetText("ImportFailure", "Failure");
            }
            else
            {
                Info = "";
                File = "";
            }
            // Raising these makes bound views re-query the indexer, where "Info" returns Error.
            RaisePropertyChanged("Info");
            RaisePropertyChanged("File");
            RaisePropertyChanged("Barcode");
        }

        /// <summary>
        /// Collects the distinct sample group names from the fifth field (index 4) of each row. It
        /// returns an empty list when the reader is not a CsvImportReader, when any row has fewer
        /// than five fields (dropping groups already found) or when the CSV format cannot be worked
        /// out.
        /// </summary>
        private ReadOnlyCollection<string> GetAllSampleGroupsFromColumn(string importFilename)
        {
            Dictionary<string, bool> samplegroups = new Dictionary<string, bool>();
            // This is the same reader instance that GetSamplesToImport installed; this method
            // calls Init, Open and Close on it before that method sets its column mapping and
            // calls Read.
            var reader = _parent.SampleImportFilter.ImportReader as CsvImportReader;
            if (reader == null)
                return new List<string>().AsReadOnly();

            reader.Init();
            reader.Delimiter = '\t';
            try
            {
                reader.SampleGroupDelimiter = ',';
                // Same code page 1252 as GetSamplesToImport, so both passes decode the file alike.
                reader.Open(importFilename, Encoding.GetEncoding(1252));

                while (true)
                {
                    // Read the next row.
                    var values = reader.ReadLine();
                    if (values == null) break;

                    // Too less columns found, cancel.
                    if (5 > values.Length) return new List<string>().AsReadOnly();

                    // Found sample groups to import.
                    string sampleGroupsText = values[4];
                    // The upper-cased split is used only for the marker test, so "g_empty" or
                    // "G_Invalid" anywhere in the field skips the whole row.
                    var upperCaseSampleGroups = sampleGroupsText.ToUpper().Split(',');
                    if (upperCaseSampleGroups.Contains("G_EMPTY")) continue;
                    if (upperCaseSampleGroups.Contains("G_INVALID")) continue;
                    // Names are taken from the field in its original case.
                    string[] splitted = sampleGroupsText.Split(',');

                    foreach (string splits in splitted)
                    {
                        // Empty pieces, such as from "A,,B" or a trailing comma, are skipped.
                        if (string.IsNullOrEmpty(splits)) continue;
                        // The check is case-sensitive, so "Blood" and "blood" are both kept; the
                        // later matching against project groups ignores case.
                        if (!samplegroups.ContainsKey(splits)) samplegroups.Add(splits, true);

                    }

                }
            }
            catch (FormatException) //no columns found because unable to figure out the csv format
            {
                // A format failure returns an empty list without a token; any other exception adds
                // CSVMalformedError and still returns the groups collected so far.
                return new List<string>().AsReadOnly();
            }
            catch (Exception)
            {
                AddErrorToken("CSVMalformedError");
            }
            finally
            {
                // Runs on every path, including the early returns inside the loop.
                reader.Close();
            }

            return samplegroups.Keys.ToList().AsReadOnly();

        }

        /// <summary>
        /// Gets the sample import which reads the samples from the textfile.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<SampleImport> GetSamplesToImport(string importFilename)
        {
            // Checks that the file exists, installs a fresh reader, counts the rows, maps project
            // groups, reads the samples with a fixed column layout, rewrites their wells and drops
            // samples without groups. It then validates each sample and adds tokens. Samples are
            // returned even when tokens were recorded, except for the early exits.
            List<SampleImport> toImport = new List<SampleImport>();
            // Earlier tokens, such as one added through the indexer, are dropped here.
            _errorTokens.Clear();

            // A missing file yields FileDoesNotExist and an empty list, and the parent's reader is
            // left unchanged.
            if (!System.IO.File.Exists(importFilename))
            {
                AddErrorToken("FileDoesNotExist");
                return toImport.AsReadOnly();
            }

            // Replacing the parent filter's reader is what lets GetAllSampleGroupsFromColumn find
            // a CsvImportReader during this call.
            _parent.SampleImportFilter.ImportReader = new CsvImportReader(importFilename, Encoding.GetEncoding(1252));

            var reader = _parent.SampleImportFilter.ImportReader as CsvImportReader;

            try
            {
                reader.Init();
                reader.HasHeaders = true;
                reader.Delimiter = '\t';

                try
                {
                    // A failed open is only recorded; the row count below still runs, and the
                    // check at the malformed token then stops the read.
                    reader.Open(importFilename, Encoding.GetEncoding(1252));
                }
                catch (Exception)
                {
                    AddErrorToken("CSVMalformedError");
                }

                int numberOfRows = 0;

                try
                {
                    numberOfRows = reader.NumberOfEntries();
                }
                catch (ArgumentException ex)
                {
                    // Only an ArgumentException with .NET's Dictionary duplicate-key message
                    // counts as malformed; any other ArgumentException leaves numberOfRows at 0
                    // and adds no token.
                    if (ex.Message == "An item with the same key has already been added.")
                    {
                        AddErrorToken("CSVMalformedError");
                        RaisePropertyChanged("Error");
                    }
                }

                // Every row is selected for import; for example, 3 entries give ImportRows [0, 1,
                // 2].
                List<int> rows = new List<int>();
                for (int i = 0; i < numberOfRows; i++)
                {
                    rows.Add(i);
                }
                reader.ImportRows = rows;

                // Stops before any mapping or reading once the open or the count has failed; the
                // finally block still closes the reader.
                if (_errorTokens.Contains("CSVMalformedError"))
                {
                    return toImport.AsReadOnly();
                }
                int samplename = -1;
                int samplewell = -1;
                int sampleid = -1;
                int sampleconc = -1;
                List<SampleGroupColumnMap> projectSampleGroupColumnIndexMappings = new List<SampleGroupColumnMap>();

                // Yields one entry per project sample group, paired with the file's group name
                // that matches it ignoring case, or with an empty name; it is empty when the file
                // has no usable groups.
                var list = GetProjectSampleGroupsToSampleGroupsFromFileViewModels(importFilename);

                foreach (var mapping in list)
                    projectSampleGroupColumnIndexMappings.Add(new SampleGroupColumnMap(mapping.SamplGroup, 0) { SampleGroupNameFromImportFile = mapping.SelectedSampleGroupNameFromFile });

                // Fixed layout: well in column 1, name in 2, id in 3, concentration in 4, groups
                // in 5; the group scan read the fifth field at index 4.
                reader.SampleNameColumn = 2;
                reader.SampleIdColumn = 3;
                reader.SampleConcentrationColumn = 4;
                reader.SampleWellColumn = 1;
                reader.ExistingSampleGroups = ExistingSampleGroups;
                reader.SampleGroupToColumnMapping = projectSampleGroupColumnIndexMappings;
                reader.AreAllSamplesInOneGroup = true;
                reader.SampleGroupColumnNumber = 5;
                reader.SampleGroupDelimiter = ',';
                try
                {
                    toImport.AddRange(reader.Read());
                    // Samples to drop are gathered first and removed after the loop, since
                    // removing from toImport while enumerating it would throw.
                    List<SampleImport> removeImport = new List<SampleImport>();
                    foreach (SampleImport sampleToImport in toImport)
                    {
                        var well = string.Empty;
                        if (!IsStorageImport)
                        {
                            // The prefix before the first "." of Segment is joined with the well;
                            // when the part after the dot is 2, the well moves up by 8. For
                            // example, Segment "S.2" with well "3" gives "S.11", and "S.1" with
                            // well "3" gives "S.3".
                            well = Segment.Substring(0, Segment.IndexOf(".")) + "." + sampleToImport.Well;
                            if (int.Parse(Segment.Substring(Segment.IndexOf(".") + 1)) == 2)
                                well = Segment.Substring(0, Segment.IndexOf(".")) + "." + (int.Parse(sampleToImport.Well) + 8);

                            sampleToImport.Well = well;
                        }
                        else
                            sampleToImport.Well = _currentPlate.ParentArrestor.DisplayCoordinate + "." + sampleToImport.Well;


                        // Samples that carry no group are dropped without a token.
                        if (sampleToImport.SampleGroups.Count() == 0)
                            removeImport.Add(sampleToImport);
                    }

                    foreach (SampleImport remove in removeImport)
                    {
                        toImport.Remove(remove);
                    }

                    // A malformed token left by the group scan in this call is withdrawn, because
                    // the read itself succeeded.
                    if (_errorTokens.Contains("CSVMalformedError"))
                    {
                        _errorTokens.Remove("CSVMalformedError");
                    }
                    // For example, when every row lacks a group, nothing remains and
                    // NoSamplesToImportFound is recorded.
                    if (toImport.Count < 1)
                        AddErrorToken("NoSamplesToImportFound");
                }
                catch (Exception)
                {
                    // Any failure in the read or in the well rewrite is recorded here; the
                    // validation below still runs on whatever toImport holds.
                    AddErrorToken("CSVMalformedError");
                }

                // Stored before the column checks below, because ValidateColumnNumber compares
                // against it.
                _readerColumnCount = reader.ColumnCount;
                if (sampleid > reader.ColumnCount || samplename > reader.ColumnCount || samplewell > reader.ColumnCount || sampleconc > reader.ColumnCount)
                {
                    AddErrorToken("InvalidColumnEnteredError");
                }

                // Each project group with a Column entry must name a column from 1 to the column
                // count; the first bad entry adds one token and stops the check.
                foreach (var item in ExistingSampleGroupsForDataGrid)
                {
                    if (!string.IsNullOrEmpty(item.Column))
                    {
                        if (!ValidateColumnNumber(item.Column))
                        {
                            AddErrorToken("InvalidColumnEnteredError");
                            break;
                        }
                    }
                }

                // Check in the sample wells if duplicates are there and if the samples are in wells where a fluid is
                // present and if the sample is already present in the project.
                Dictionary<string, string> sampleObject = new Dictionary<string, string>();
                // sampleObject holds lower-cased "name|id" and "|id" keys, and wellsObject holds
                // accepted well names, so repeats can be found within this file.
                Dictionary<string, string> wellsObject = new Dictionary<string, string>();
                List<ImportedSamplesItemViewModel> importedSamples = new List<ImportedSamplesItemViewModel>();

                foreach (SampleImport sampleToImport in toImport)
                {
                    ImportedSamplesItemViewModel item = new ImportedSamplesItemViewModel();
                    item.Name = sampleToImport.DisplayName;
                    item.Id = sampleToImport.Id;
                    double val = 0;
                    // A value that does not parse stays 0 and is shown as "0.00"; "1.5" is shown
                    // as "1.50".
                    double.TryParse(sampleToImport.Concentration, NumberStyles.Float, _enCulture, out val);
                    item.Concentration = val.ToString("0.00");
                    item.AddSampleGroups(sampleToImport.SampleGroups);
                    item.Well = sampleToImport.Well;
                    importedSamples.Add(item);

                    // Check for existing sample ids (Just for the validation info.)
                    String sampleidkey = "|" + sampleToImport.Id.ToLower();
                    // Name "S1" with id "ID7" gives keys "s1|id7" and "|id7". A later "s1"/"id7",
                    // or "S2"/"ID7", hits one of them and is reported as a duplicate. An empty id
                    // gives "|", which is left out of the id check, and when both name and id are
                    // empty the key is "|".
                    String sampleobjkey = sampleToImport.DisplayName.ToLower() + "|" + sampleToImport.Id.ToLower();
                    if ((sampleObject.ContainsKey(sampleobjkey) || sampleObject.ContainsKey(sampleidkey)) && sampleidkey != "|")
                        AddErrorToken("DuplicateSampleNameAndIDWithinFileError");
                    else if (sampleobjkey == "|")
                        AddErrorToken("NameAndIdMustNotBeEmpty");
                    else if (!sampleObject.ContainsKey(sampleobjkey))
                    {
                        // The id key is stored only when the id is non-empty.
                        sampleObject.Add(sampleobjkey, "1");
                        if (sampleidkey != sampleobjkey && sampleidkey != "|")
                            sampleObject.Add(sampleidkey, "1");
                    }

                    // Duplicate and invalid position information will only be added when the
                    // position mapping is correct and will be checked.
                    if (ValidateColumnNumber("1"))
                    {
                        // The position checks run only when column 1 is valid, that is when the
                        // file has at least one column.
                        var well = "";
                        try
                        {
                            well = sampleToImport.Well;

                            // Resolves the rewritten well on the base plate. No position means an
                            // invalid position; a taken position means TargetPositionsInUse;
                            // otherwise the well must not repeat within the file.
                            var position = _applicationController.GetCurrentProject().Robot.BasePlate.GetPositionForWellName(well);
                            item.Well = well;
                            sampleToImport.Well = well;
                            if (position == null)
                            {
                                AddErrorToken("InvalidPositionFoundInFileError");
                            }
                            else if (!ValidatePositionIsEmptyOrSampleArea(position))
                            {
                                // Opening the arrestor field lets the user move the import to
                                // another arrestor.
                                IsArrestorReadOnly = false;
                                AddErrorToken("TargetPositionsInUse");
                            }
                            else if (wellsObject.ContainsKey(well))
                            {
                                AddErrorToken("DuplicateWellWithinFileError");
                            }
                            else
                            {
                                // Only wells that passed the checks are recorded, so duplicates
                                // are compared among accepted wells.
                                wellsObject.Add(well, "1");
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception during the lookup is reported as an invalid position.
                            AddErrorToken("InvalidPositionFoundInFileError");
                        }
                    }

                    // Concentration has to be parseable to number otherwise we throw an error.
                    if (!item.ValidateConcentration())
                    {
                        AddErrorToken("InvalidConcentrationFoundError");
                    }

                    // This Sample only gives the validators a context for id and name.
                    Sample sample = new Sample();
                    sample.Id = sampleToImport.Id;
                    sample.DisplayName = sampleToImport.DisplayName;

                    // The id check is skipped for an empty id.
                    if (sampleToImport.Id != "")
                    {
                        IValidator sampleValidator = _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<Sample>();
                        //Because we used the Display Name to search for the current sample, suppress the message banner from showing the wrong result.
                        sampleValidator.ShouldRegisterMessages = false;
                        // A returned message means the project's validator rejected the id, which
                        // is reported as an existing id.
                        ValidationMessage validationResultId = sampleValidator.ValidateProperty("id", sampleToImport.Id, sample);
                        if (validationResultId != null)
                            AddErrorToken("ExistingSampleIdFoundError");
                    }

                    IValidator smpVal = _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<Sample>();
                    smpVal.ShouldRegisterMessages = false;
                    ValidationMessage validationResult = smpVal.ValidateProperty("displayname", sampleToImport.DisplayName, sample);
                    if (validationResult != null)
                    {
                        // The empty name and id token is passed through; any other name failure is
                        // checked again through the id, and only a second failure is reported as
                        // an existing name.
                        if (validationResult.NotificationToken == Notification.NameAndIdMustNotBeEmpty)
                            AddErrorToken("NameAndIdMustNotBeEmpty");
                        else
                        {
                            validationResult = smpVal.ValidateProperty("id", sampleToImport.Id, sample);
                            if (validationResult != null)
                                AddErrorToken("ExistingSampleNameFoundError");
                        }
                    }
                }



            }
            catch (MalformedCsvException)
            {
                // The CSV library's malformed exception gets its own token; any other exception is
                // shown in a dialog, and the list is returned either way.
                AddErrorToken("CsvMalformedException");
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            finally
            {
                // Also runs after the early return that follows a failed open or count.
                reader.Close();
            }

            return toImport.AsReadOnly();
        }

        /// <summary>
        /// Expected as "prefix.number"; without a "." the rewrite above throws and is recorded as
        /// CSVMalformedError.
        /// </summary>
        public String Segment { get; set; }
        public String File { get; set; }
        public String PlateId { get; set; }
        public String Info { get; set; }

        /// <summary>
        /// Chooses the well prefix: the arrestor coordinate when true, the Segment prefix
        /// otherwise.
        /// </summary>
        public bool IsStorageImport { get; set; }

        /// <summary>
        /// Validates the cell if it contains a column number.
        /// The number should be between 1 and the readercount.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ValidateColumnNumber(String value)
        {
            try
            {
                // With a column count of 5: "3" gives true, and "0", "6", "x" or an overflowing
                // number give false; null converts to 0 and so gives false.
                int intValue = Convert.ToInt32(value);
                if (intValue < 1 || intValue > _readerColumnCount)
                {
                    return false;
                }
                else
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Verify the position can be in use for Sample Importing.
        /// This can be no functional area or sample area and nothing on it.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private bool ValidatePositionIsEmptyOrSampleArea(Position position)
        {
            // The position is accepted when it has no functional area, or when it is a sample area
            // with no fluid transport and no position groups.
            if (position.FunctionalArea == null || (position.FunctionalArea is SampleArea && position.HasFluidTransport == false && position.PositionGroups.Count == 0))
                return true;

            return false;
        }

        /// <summary>
        /// Gets the existing sample groups.
        /// </summary>
        /// <value>The existing sample groups.</value>
        public ReadOnlyCollection<SampleGroup> ExistingSampleGroups
        {
            get
            {
                // Returns the position groups of the project's SampleArea cast with "as", so
                // entries that are not SampleGroup become null. It returns an empty list when
                // there is no area or no groups.
                SampleArea psArea = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
                if (psArea == null || psArea.PositionGroups == null || psArea.PositionGroups.Count < 1) return new List<SampleGroup>().AsReadOnly();

                List<SampleGroup> sampleGroups = new List<SampleGroup>();
                sampleGroups = psArea.PositionGroups.Select(sgA => sgA as SampleGroup).ToList();
                return sampleGroups.AsReadOnly();
            }
        }

        private ReadOnlyCollection<ProjectSampleGroupToNameFromFileMappingViewModel> GetProjectSampleGroupsToSampleGroupsFromFileViewModels(string importFilename)
        {
            ReadOnlyCollection<SampleGroup> existingSampleGroupsInProject = ExistingSampleGroups;
            List<ProjectSampleGroupToNameFromFileMappingViewModel> existingSampleGroupsMappingViewModelColl = new List<ProjectSampleGroupToNameFromFileMappingViewModel>();
            List<string> samplegroupsFromCsvColumn = GetAllSampleGroupsFromColumn(importFilename).ToList();

            // no mapping can be made, so return an empty list
            if (samplegroupsFromCsvColumn.Count == 0)
                return existingSampleGroupsMappingViewModelColl.AsReadOnly();

            foreach (SampleGroup existingSampleGroup in existingSampleGroupsInProject)
            {
                // Picks the first file group whose name equals the project group's DisplayName,
                // ignoring case.
                string sampleGroupFromCsvFile = samplegroupsFromCsvColumn.Where(n => n.ToLower() == existingSampleGroup.DisplayName.ToLower()).FirstOrDefault();

                // Project groups without a match are still listed, with an empty file name.
                if (sampleGroupFromCsvFile == null) sampleGroupFromCsvFile = string.Empty;

                existingSampleGroupsMappingViewModelColl.Add(new ProjectSampleGroupToNameFromFileMappingViewModel(existingSampleGroup, sampleGroupFromCsvFile));
            }

            return existingSampleGroupsMappingViewModelColl.AsReadOnly();
        }

        public ReadOnlyCollection<SampleGroupColumnItemViewModel> ExistingSampleGroupsForDataGrid
        {
            get
            {
                // New item view models are built on every access, so their state does not carry
                // over between reads.
                List<SampleGroupColumnItemViewModel> sampleGroupToColumnMap = new List<SampleGroupColumnItemViewModel>();
                foreach (SampleGroup sampleGroup in ExistingSampleGroups)
                {
                    SampleGroupColumnItemViewModel sampleGroupColumnItem = new SampleGroupColumnItemViewModel(sampleGroup, _applicationController);
                    sampleGroupToColumnMap.Add(sampleGroupColumnItem);
                }
                return sampleGroupToColumnMap.AsReadOnly();
            }
        }

        public void AddErrorToken(string errorToken)
        {
            // Adding a token twice has no effect, so each message appears only once in Error.
            if (!_errorTokens.Contains(errorToken))
                _errorTokens.Add(errorToken);
        }

        public void RemoveErrorToken(string errorToken)
        {
            if (_errorTokens.Contains(errorToken))
                _errorTokens.Remove(errorToken);
        }

        public void RaiseInfoPropertyChanged()
        {
            // Lets the parent refresh the Info binding, which re-reads Error through the indexer.
            RaisePropertyChanged("Info");
        }

        /// <summary>
        /// Build the error message
        /// </summary>
        public string Error
        {
            get
            {
                try
                {
                    // No tokens means an empty string, which the update methods read as success.
                    if (_errorTokens.Count < 1) return string.Empty;
                    List<string> errors = new List<string>();
                    foreach (var errorToken in _errorTokens)
                        errors.Add(_moduleTexts.GetText(errorToken, errorToken));

                    return String.Join("\n", errors);
                }
                catch (Exception ex)
                {
                    // On failure the dialog is shown and the exception text is returned, so Error
                    // is non-empty and Info shows failure.
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                    return ex.Message;
                }
            }
        }

        #region Storage Import related

        public string StorageImportFileName
        {
            get { return _storageImportFileName; }
            set
            {
                // Setting the same name again does nothing, so no re-read happens.
                if (_storageImportFileName == value) return;
                _storageImportFileName = value;
                RaisePropertyChanged("StorageImportFileName");

                // The coordinate is reset so the plate lookup below decides the arrestor again.
                _arrestorInfo = null;
                RaisePropertyChanged("ArrestorInfo");

                // Clearing the name clears errors and Info without reading any file.
                if (String.IsNullOrEmpty(_storageImportFileName))
                {
                    _errorTokens.Clear();
                    Info = string.Empty;

                    RaisePropertyChanged("Info");
                    RaisePropertyChanged("StorageImportFileName");
                    return;
                }

                // Takes the text inside the last parentheses that end the name: "Run (P42)" gives
                // PlateId "P42", and because ".*" is greedy, "a (x) (y)" gives "y".
                var regex = new Regex(@"^.*\((.+)\)$");
                var match = regex.Match(_storageImportFileName);
                if (match.Success)
                {
                    var plateIdGroup = match.Groups[1];
                    PlateId = plateIdGroup.Value;
                    // Looks for a plate on the base plate with exactly that PlateId; there is no
                    // fallback to partial matches.
                    _currentPlate = _applicationController.GetCurrentProject().Robot.BasePlate.Plates.Where(p => p.PlateId == PlateId).FirstOrDefault();
                    if (_currentPlate == null)
                    {
                        IsArrestorReadOnly = false;
                        AddErrorToken("UnableToFindPlateIdOnBasePlate");
                        AddErrorToken("InsertTheArrestorNr");
                        Info = _moduleTexts.GetText("ImportFailure", "Failure");
                        RaisePropertyChanged("Info");
                        return;
                    }
                    IsArrestorReadOnly = true;
                    // Setting ArrestorInfo also runs its own lookup, and for a fluid plate it
                    // calls UpdateFromStorageImportFileName, so the file is read there and again
                    // at the end of this setter.
                    ArrestorInfo = _currentPlate.ParentArrestor.DisplayCoordinate;
                    // For a plate that is not a fluid plate, the ArrestorInfo setter has already
                    // added UnableToFindAPlateOnThisArrestor.
                    if (!(_currentPlate is FluidPlate))
                    {
                        Info = _moduleTexts.GetText("ImportFailure", "Failure");
                        RaisePropertyChanged("Info");
                        return;
                    }
                }
                else
                {
                    // A name that does not end in "(...)", such as "Run42", has no plate id.
                    AddErrorToken("UnableToGetPlateIdFromFilename");
                    Info = _moduleTexts.GetText("ImportFailure", "Failure");
                    RaisePropertyChanged("Info");
                    return;
                }
                UpdateFromStorageImportFileName();
            }
        }

        public string ArrestorInfo
        {
            get { return _arrestorInfo; }
            set
            {
                if (_arrestorInfo == value) return;
                _arrestorInfo = value;
                RaisePropertyChanged("ArrestorInfo");

                // Finds the plate whose parent arrestor shows this coordinate, so a typed arrestor
                // can override the plate from the file name.
                _currentPlate = _applicationController.GetCurrentProject().Robot.BasePlate.Plates.Where(p => p.ParentArrestor.DisplayCoordinate == _arrestorInfo).FirstOrDefault();
                if ((_currentPlate == null) || (!(_currentPlate is FluidPlate)))
                {
                    AddErrorToken("UnableToFindAPlateOnThisArrestor");
                    // The Info text is unchanged; raising it makes bound views fetch the new Error
                    // through the indexer.
                    RaisePropertyChanged("Info");
                    IsArrestorReadOnly = false;
                }
                else
                {
                    IsArrestorReadOnly = true;
                    UpdateFromStorageImportFileName();
                }


            }
        }

        public bool IsArrestorReadOnly
        {
            get { return _isArrestorReadOnly; }
            set
            {
                // No equality check, so every assignment raises a notification.
                _isArrestorReadOnly = value;
                RaisePropertyChanged("IsArrestorReadOnly");
            }
        }

        public ReadOnlyCollection<SampleImport> SampleImport
        {
            // Null until the first successful call of an update method with a non-empty name.
            get { return _sampleImport; }
        }

        /// <summary>
        /// Event for manually entered filename.
        /// </summary>
        public void UpdateFromStorageImportFileName()
        {
            // Same sequence as UpdateFromBarcode, but the file name comes from
            // StorageImportFileName.
            String dataLocation = _parent.SampleDataLocation;
            _errorTokens.Clear();
            if (!String.IsNullOrEmpty(StorageImportFileName))
            {
                File = StorageImportFileName + ".csv";
                _sampleImport = GetSamplesToImport(dataLocation + "\\" + File);

                if (Error == string.Empty)
                    Info = SampleImport.Count + " " + _moduleTexts.GetText("samples", "samples");
                else
                    Info = _moduleTexts.GetText("ImportFailure", "Failure");
            }
            else
            {
                Info = "";
                File = "";
            }
            RaisePropertyChanged("Info");
            RaisePropertyChanged("File");
            RaisePropertyChanged("StorageImportFileName");
        }

        #endregion

        #endregion

        #region IDataErrorInfo Members
        /// <summary>
        /// Tokens added here persist until the next update clears them, so Error and Info then
        /// include SameBarcode or NoFileFound as well.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Barcode":
                        // The parent decides whether this row's barcode is allowed, for example
                        // whether another row already uses it.
                        if (!_parent.ValidateBarcode(this))
                        {
                            AddErrorToken("SameBarcode");
                            return _parent.ErrorStringForToken("SameBarcode");
                        }
                        break;

                    case "File":
                        if (string.IsNullOrEmpty(File) && !string.IsNullOrEmpty(this.Barcode))
                        {
                            AddErrorToken("NoFileFound");
                            return _parent.ErrorStringForToken("NoFileFound");
                        }
                        break;

                    case "Info":
                        // Info carries every collected error as one newline-separated message.
                        return (Error);
                }
                return string.Empty;
            }
        }
        #endregion
    }
}
