/*
 * View model for a dialog that imports in one of two modes, chosen by the _isStorageImport flag.
 * In easyMAG mode, ShowDialog builds one read-only-listed vessel row per segment of certain plates
 * in the current project. In storage mode, the user adds rows to a BindingList grid. The same flag
 * selects which grid is visible, which registry folder SampleDataLocation returns, and which
 * validation CanImport performs. Row problems are recorded as error tokens on each
 * VesselsItemViewModel and translated through ErrorStringForToken. PathChanged is called by the
 * options command after new folders are saved, and CleanUp releases the lists and the event
 * subscription when the dialog is done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardImportFilters.Common.Interface;
using Draviza.Piro.StandardImportFilters.Common.ViewModel.ApplicationCommands;
using System.Collections.ObjectModel;
using Draviza.Piro.StandardImportFilters.Common.BarcodeVesselReader;
using Draviza.Piro.ViewModels.ViewModels;


namespace Draviza.Piro.StandardImportFilters.Common.ViewModel
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so every dialog starts with empty
    /// row lists.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class EasyMAGImportViewModel : System.Waf.Applications.ViewModel<IEasyMAGImportView>,IDataErrorInfo
    {
		#region Fields

		private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "EasyMAGImportViewModel");
		private IApplicationController _applicationController;
        private ISampleImportFilter _sampleImportFilter;
        /// <summary>
        /// Rows of the storage-import grid. New rows are created through
        /// AddingNewRowToStorageImportPlateList, not by a parameterless constructor.
        /// </summary>
        private BindingList<VesselsItemViewModel> _storageImportPlateList = new BindingList<VesselsItemViewModel>();
        /// <summary>
        /// Set by ShowDialog or the IsStorageImport setter, and read by nearly every property
        /// below.
        /// </summary>
        private bool _isStorageImport = false;
        /// <summary>
        /// Vessel rows for easyMAG mode. They are filled only in ShowDialog and exposed to callers
        /// only as a read-only wrapper through VesselList.
        /// </summary>
        private List<VesselsItemViewModel> _vesselViewModelList = new List<VesselsItemViewModel>();

        #endregion

        #region Commands

        public ICommand OptionsCommand { get; set; }
        public ICommand AbortCommand { get; set; }
        public ICommand ImportCommand { get; set; }

		#endregion

		#region Constructors
		[ImportingConstructor]
		public EasyMAGImportViewModel(IEasyMAGImportView view, IApplicationController appCtrl)
			: base(view)
		{
            _applicationController = appCtrl;
            this.ImportCommand = new ImportEasyMAGCmd(_applicationController, this);
            this.OptionsCommand = new OptionsEasyMAGCmd(_applicationController, this);
			this.AbortCommand = new AbortEasyMAGCmd(_applicationController, this);
            // AllowNew lets the grid's blank new row call AddingNew, where the handler supplies a
            // row that is wired to this view model and the controller.
            _storageImportPlateList.AllowNew = true;
            _storageImportPlateList.AddingNew += new AddingNewEventHandler(AddingNewRowToStorageImportPlateList);            
		}

		#endregion

        private void AddingNewRowToStorageImportPlateList(object sender, AddingNewEventArgs e)
        {
            // The new row gets the current mode, so a row added in storage mode behaves as a
            // storage row.
            VesselsItemViewModel newPlate = new VesselsItemViewModel(this, _applicationController);
            e.NewObject = newPlate;
            newPlate.IsStorageImport = _isStorageImport;
            
        }

        #region Interface

        /// <summary>
        /// Unsubscribing drops the list's reference back to this view model. Clearing both lists
        /// leaves the instance empty but does not reset the mode.
        /// </summary>
        public void CleanUp()
        {
            _storageImportPlateList.AddingNew -= AddingNewRowToStorageImportPlateList;
            _storageImportPlateList.Clear();
            _vesselViewModelList.Clear();
        }

        /// <summary>
        /// True if all read plates doesn't contain any error
        /// </summary>
        public bool CanImport
        {
            // Reading this property is not side-effect free in storage mode: it removes rows,
            // clears and re-adds duplicate error tokens, and rewrites row Info texts. In easyMAG
            // mode, the first vessel that has an error returns false. Otherwise the result is true
            // only if at least one vessel has a File. For example, three vessels with no errors
            // and one file give true, while zero vessels give false.
            get
            {
                bool canImport = false;
                if (!_isStorageImport)
                {
                    foreach (VesselsItemViewModel vesselViewModel in VesselList)
                    {
                        if (!string.IsNullOrEmpty(vesselViewModel.Error))
                        {
                            return false;
                        }
                        if (!string.IsNullOrEmpty(vesselViewModel.File))
                        {                            
                            canImport = true;
                        }
                    }
                }
                else
                {
                    // Rows are collected first and removed after the loop, because removing them
                    // inside the foreach would change the list while it is being enumerated.
                    List<VesselsItemViewModel> removeItemList = new List<VesselsItemViewModel>();
                    foreach (VesselsItemViewModel plateViewModel in StorageImportPlateList)
                    {
                        //As treeview uses virtualizing stackpanel, not all grid rows are created on window startup, 
                        //so such empty row may exist. 
                        if (string.IsNullOrEmpty(plateViewModel.StorageImportFileName))
                        {
                            if (!string.IsNullOrEmpty(plateViewModel.ArrestorInfo) ||
                                 !string.IsNullOrEmpty(plateViewModel.File) ||
                                 !string.IsNullOrEmpty(plateViewModel.Info))
                            {
                                //Should never happen
                                removeItemList.Add(plateViewModel);
                            }
                            continue;
                        }
                    }

                    foreach (VesselsItemViewModel plateViewModel in removeItemList)
                    {                        
                        _storageImportPlateList.Remove(plateViewModel);
                    }

                    // The old duplicate tokens are cleared before the checks below, so a duplicate
                    // the user has since fixed stops being reported.
                    foreach (VesselsItemViewModel plateViewModel in StorageImportPlateList)
                    {
                        plateViewModel.RemoveErrorToken("ThisArrestorIsUsedMultipleTimes");
                        plateViewModel.RemoveErrorToken("ThisFileIsUsedMultipleTimes");
                        plateViewModel.RaiseInfoPropertyChanged();
                    }
                                        
                    // Because of the short-circuit ||, the arrestor check does not run in a pass
                    // where duplicated file names are found, so arrestor duplicates are marked
                    // only once the file names are distinct.
                    if (HasDublicatedFileNames() || HasDublicatedArrestorNrs())
                    {
                        return false;
                    }
                    

                    foreach (VesselsItemViewModel plateViewModel in StorageImportPlateList)
                    {
                        if (!string.IsNullOrEmpty(plateViewModel.Error))
                        {
                            return false;
                        }
                        if (!string.IsNullOrEmpty(plateViewModel.File))
                        {
                            if (plateViewModel.SampleImport != null)
                            {
                                // The row shows its sample count, for example a SampleImport with
                                // 12 entries gives "12 samples".
                                plateViewModel.Info = plateViewModel.SampleImport.Count + " " + _moduleTexts.GetText("samples", "samples");
                                plateViewModel.RaiseInfoPropertyChanged();
                            }
                            canImport = true;
                        }
                    }
                }
                return canImport;
            }            
        }
        
        public string ImportType { get; set; }

        /// <summary>
        /// The first pass keeps one copy of each distinct non-empty arrestor value and lists each
        /// duplicated value once. For example, arrestors A, B, A, A give the distinct values [A, B]
        /// and the duplicates [A]. The second pass then marks every row carrying a duplicated
        /// value, including its first occurrence.
        /// </summary>
        private bool HasDublicatedArrestorNrs()
        {
            List<string> valueList = new List<string>();
            List<string> dublicateValueList = new List<string>();
            foreach (VesselsItemViewModel plate in StorageImportPlateList)
            {
                if (!string.IsNullOrEmpty(plate.ArrestorInfo) && !dublicateValueList.Contains(plate.ArrestorInfo))
                {
                    if (valueList.Contains(plate.ArrestorInfo))
                    {
                        dublicateValueList.Add(plate.ArrestorInfo);
                    }
                    else
                    {
                        valueList.Add(plate.ArrestorInfo);
                    }
                }
            }

            foreach (string arrestorNr in dublicateValueList)
            {
                string tempArrestorNr = arrestorNr;
                IEnumerable<VesselsItemViewModel> arrestorList =
                    StorageImportPlateList.Where(x => x.ArrestorInfo == tempArrestorNr);
                foreach (VesselsItemViewModel vessel in arrestorList)
                {
                    // The row's arrestor is editable only when its PlateId matches none of the
                    // plates on the current project's base plate. Rows that match a plate keep the
                    // arrestor read-only.
                    vessel.IsArrestorReadOnly = false;

                    foreach (Plate plate in _applicationController.GetCurrentProject().Robot.BasePlate.Plates)
                    {
                        if (plate.PlateId == vessel.PlateId)
                        {
                            vessel.IsArrestorReadOnly = true;
                        }
                    }

                    vessel.AddErrorToken("ThisArrestorIsUsedMultipleTimes");
                    vessel.Info = _moduleTexts.GetText("ImportFailure", "Failure");
                    vessel.RaiseInfoPropertyChanged();
                }
            }

            if (dublicateValueList.Count > 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same two-pass scheme as HasDublicatedArrestorNrs, applied to StorageImportFileName.
        /// Every row sharing a repeated file name gets the file error token and the failure text.
        /// </summary>
        private bool HasDublicatedFileNames()
        {
            List<string> valueList = new List<string>();
            List<string> dublicateValueList = new List<string>();
            foreach (VesselsItemViewModel plate in StorageImportPlateList)
            {
                if (!dublicateValueList.Contains(plate.StorageImportFileName))
                {
                    if (valueList.Contains(plate.StorageImportFileName))
                    {
                        dublicateValueList.Add(plate.StorageImportFileName);
                    }
                    else
                    {
                        valueList.Add(plate.StorageImportFileName);
                    }
                }
            }

            foreach (string file in dublicateValueList)
            {
                string tempFile = file;
                IEnumerable<VesselsItemViewModel> fileList = StorageImportPlateList.Where(x => x.StorageImportFileName == tempFile);
                foreach (VesselsItemViewModel vessel in fileList)
                {
                    vessel.AddErrorToken("ThisFileIsUsedMultipleTimes");
                    vessel.Info = _moduleTexts.GetText("ImportFailure", "Failure");
                    vessel.RaiseInfoPropertyChanged();
                }
            }

            if (dublicateValueList.Count > 0)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Path from user settings.
        /// </summary>
        public string SampleDataLocation
        {
            // In easyMAG mode this returns the registry value that OKImportOptionsCmd writes, or
            // an empty string when the key is missing, with no fallback folder. In storage mode it
            // returns the storage export filter's "LastUsedFolder", defaulting to the user's
            // Personal (documents) folder.
            get
            {
                if (_isStorageImport == false)
                {
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + "\\Settings\\StandardImportFilters\\EasyMAGImportFilter"))
                    {
                        if (key == null)
                        {
                            return "";
                        }
                        return key.GetValue("SampleDataLocation", "").ToString();
                    }
                }
                else
                {
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + "\\Settings\\StandardExportFilters\\StorageInfoExportFilter", true))
                    {
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        if (key != null)
                        {
                            path = key.GetValue("LastUsedFolder", path).ToString();
                        }
                        return path;
                    }
                }
            }
        }

        #endregion Public methods.

        public ISampleImportFilter SampleImportFilter
        {
            get { return _sampleImportFilter; }
            set { _sampleImportFilter = value; }
        }

        public string DummyKeyTranslationMethod
        {
            get
            {

                return null;
            }
        }

        /// <summary>
        /// AsReadOnly wraps the live list, so rows added later by ShowDialog appear through it, but
        /// callers cannot add or remove rows.
        /// </summary>
        public ReadOnlyCollection<VesselsItemViewModel> VesselList
        {
            get
            {
                return _vesselViewModelList.AsReadOnly();
            }
        }

        /// <summary>
        /// A barcode is rejected only if a vessel in a different segment already has it. Comparing
        /// segments skips the changed vessel itself, and an empty barcode is always accepted. For
        /// example, if segments "1.1" and "1.2" both carry barcode "X", the result is false.
        /// </summary>
        public bool ValidateBarcode(VesselsItemViewModel changedVessel)
        {
            if (!string.IsNullOrEmpty(changedVessel.Barcode))
            {
                foreach (VesselsItemViewModel vessel in VesselList)
                {
                    if (changedVessel.Segment != vessel.Segment && changedVessel.Barcode == vessel.Barcode)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Only easyMAG vessel rows are refreshed here; storage rows are left as they are.
        /// </summary>
        public void PathChanged()
        {
            foreach (VesselsItemViewModel vessel in VesselList)
            {
                vessel.UpdateFromBarcode();
            }
        }

        /// <summary>
        /// Lets rows or commands raise PropertyChanged on this view model for any property name,
        /// for example so a binding re-reads CanImport.
        /// </summary>
        public void RefreshDependencyProperty(string propName)
        {
            RaisePropertyChanged(propName);
        }

        public string WindowTitle
        {
            get
            {
                // Keyed on the ImportType string rather than _isStorageImport, so the title
                // follows whatever ImportType was set to.
                if (this.ImportType == "storageImport")
                {
                    return _moduleTexts.GetText("ImportStorageWindowTitle", "Storage import");
                }
                else
                {
                    return _moduleTexts.GetText("ImportEasyMagVessels","Import easyMAG vessels");
                }
            }
        }

        public Visibility IsVesselGridVisible
        {
            get
            {
                if (_isStorageImport)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility IsStorageGridVisible
        {
            get
            {
                if (_isStorageImport)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #region IDataErrorInfo Members

        /// <summary>
        /// The dialog itself reports no errors; validation lives on the individual rows and is
        /// checked in CanImport.
        /// </summary>
        public string this[string columnName]
        {
            get { return string.Empty; }
        }

        public string ErrorStringForToken(string token)
        {
            // The token doubles as the default text, so a token such as
            // "ThisFileIsUsedMultipleTimes" is shown as-is if it has no translation.
            return _moduleTexts.GetText(token, token);
        }

        public string Error
        {
            get { return ""; }
        }
        #endregion // IDataErrorInfo Members

        #region Dialog

        /// <summary>
        /// In easyMAG mode, plates are ordered by numeric DisplayCoordinate, and only plates
        /// matching one of the two GUIDs contribute rows. Each row is labelled
        /// "coordinate.segmentNumber", so segment 5 of the plate at "3" becomes "3.5". Every
        /// plate's DisplayCoordinate must parse as an integer, or int.Parse throws before the
        /// dialog opens.
        /// </summary>
        public void ShowDialog(object owner, bool isStorageImport)
        {
            _isStorageImport = isStorageImport;
            if (!isStorageImport)
            {
                List<Plate> sortedPlateList = _applicationController.GetCurrentProject().Robot.BasePlate.Plates.OrderBy(x => int.Parse(x.DisplayCoordinate)).ToList();
                foreach (Plate plate in sortedPlateList)
                {
                    if (plate.Guid == Guid.Parse("AA0A2FAA-A118-4E67-8F8B-846DBAACCC8F") || //MagMAX96PlateGuid
                        plate.Guid == Guid.Parse("9d9b2344-a988-4c05-945b-06488134557b"))//Quick-DNA MagBead
                    {
                        // Relies on plates with these GUIDs being FluidPlate instances.
                        foreach (Segment seg in (plate as FluidPlate).Segments)
                        {
                            VesselsItemViewModel vessel = new VesselsItemViewModel(this, _applicationController);
                            vessel.Segment = plate.DisplayCoordinate + "." + seg.InternalNumber;
                            _vesselViewModelList.Add(vessel);
                        }
                    }
                }
            }
            // The rows are built before the view is shown, so the grid binds to a filled list.
            ViewCore.ShowDialog(owner, isStorageImport);
        }

        public void Close()
        {
            ViewCore.Close();
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so bound visibility properties are not re-read
        /// when only this setter is used.
        /// </summary>
        public bool IsStorageImport
        {
            get
            {
                return _isStorageImport;
            }
            set
            {
                _isStorageImport = value;
            }
        }

        public BindingList<VesselsItemViewModel> StorageImportPlateList
        {
            get 
            {
                return _storageImportPlateList;
            }
        }
        #endregion
    }
}
