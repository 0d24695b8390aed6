/*
 * View model for the Rotor Gene export dialog. It offers the system encodings, the project's
 * plates that have a reaction area and the three export compositions, and it holds the chosen file
 * path. The constructor wires the export, save-file and close commands to this instance and then
 * calls Init to fill the lists and default selections. The filter assigns ReactionExportFilter
 * after creation, and the commands depend on it for SaveSettings and Export. Changing
 * ExportFilename clears ExportFilenameValidated; the save-file command sets it again, and the
 * export command reads it to decide whether to ask before overwriting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Waf.Applications;
using Draviza.Common;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.View.Interface;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Draviza.Piro.ViewModels.ViewModels.DomainViewModels;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Common.Texts;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel.ApplicationCommands;
using Draviza.Piro.RotorGeneExportFilter.ViewModel;
using System.Collections.ObjectModel;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel
{
    /// <summary>
    /// Init wraps each value in an ExportCompositionCbxViewModel, and the export command hands the
    /// selected value to the export writer.
    /// </summary>
    public enum RotorGeneExportType
    {
        EvaluationPageNone,
        EvaluationPageBasedOnReaction,
        EvaluationPageBasedOnMixes
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RotorGeneExportViewModel : ViewModel<IRotorGeneExportView>
    {
        IApplicationController _applicationController = null;
        IReactionExportFilter _reactionExportFilter = null;

        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RotorGeneExportViewModel");
        List<Encoding> _encodingTypes = null;
        Encoding _selectedEncoding = null;
        /// <summary>
        /// Starts true while the name is empty; any change to ExportFilename sets it to false.
        /// </summary>
        bool _exportFilenameValidated = true;
        string _exportFilename = "";
        List<PlateViewModel> _plateExportList = new List<PlateViewModel>();
        ObservableCollection<ExportCompositionCbxViewModel> _exportCompositionList = new ObservableCollection<ExportCompositionCbxViewModel>();
        PlateViewModel _selectedExportPlate = null;
        ExportCompositionCbxViewModel _selectedExportComposition;

        public ICommand ExportReactionsApplicationCommand { get; set; }
        public ICommand SaveFileApplicationCommand { get; set; }
        public ICommand CloseViewApplicationCommand { get; set; }

        [ImportingConstructor]
        public RotorGeneExportViewModel(IRotorGeneExportView view, IApplicationController appCtrl)
            : base(view)
        {
            _applicationController = appCtrl;

            // The commands keep a reference to this instance, so they read the current selections
            // when they execute.
            ExportReactionsApplicationCommand = new RotorGeneExportReactionsAppCmd(_applicationController, this);
            SaveFileApplicationCommand = new SaveRotorGeneExportFileApplicationCmd(_applicationController, this);
            CloseViewApplicationCommand = new CloseRotorGeneExportViewApplicationCommand(_applicationController, this);

            // Init needs _applicationController, so it runs after that field is set.
            Init();
        }

        public void Init()
        {
            _encodingTypes = new List<Encoding>();
            // Encoding.Default is placed first, so it is the fallback when no encoding is
            // selected; it may appear again among the encodings returned by GetEncodings.
            _encodingTypes.Add(Encoding.Default);
            EncodingInfo[] encodings = Encoding.GetEncodings();
            foreach (EncodingInfo enc in encodings)
                _encodingTypes.Add(enc.GetEncoding());

            _plateExportList.Clear();
            // Without a current project, robot or base plate, the plate list stays empty and no
            // plate is selected.
            if (_applicationController.GetCurrentProject() != null && _applicationController.GetCurrentProject().Robot != null && _applicationController.GetCurrentProject().Robot.BasePlate != null)
            {
                foreach (Plate p in _applicationController.GetCurrentProject().Robot.BasePlate.Plates)
                    if (p.HasFunctionalArea<ReactionArea>())
                        _plateExportList.Add(new PlateViewModel(p));
            }
            // The first plate with a reaction area is preselected.
            if (_plateExportList.Count > 0)
                _selectedExportPlate = _plateExportList[0];

            _exportCompositionList.Clear();
            _exportCompositionList.Add(new ExportCompositionCbxViewModel(RotorGeneExportType.EvaluationPageNone));
            _exportCompositionList.Add(new ExportCompositionCbxViewModel(RotorGeneExportType.EvaluationPageBasedOnReaction));
            _exportCompositionList.Add(new ExportCompositionCbxViewModel(RotorGeneExportType.EvaluationPageBasedOnMixes));
            // The list order follows the enum, so EvaluationPageNone is the default composition.
            _selectedExportComposition = _exportCompositionList[0];
        }

        public void ShowDialog(object owner)
        {
            // ViewCore comes from the ViewModel base class, and the dialog result is not used.
            this.ViewCore.ShowDialog(owner);
        }

        public IReactionExportFilter ReactionExportFilter
        {
            get { return _reactionExportFilter; }
            set { _reactionExportFilter = value; }
        }

        public string DummyKeyTranslationMethod
        {
            get
            {
                return null;
            }
        }


        public Boolean DoReactionDefinitionsExist
        {
            get
            {
                // Requires a current project. Returns true only when the project has a reaction
                // area with at least one position group.
                Draviza.Piro.Domain.ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<Draviza.Piro.Domain.ReactionArea>();
                if (reactionArea == null)
                    return false;
                if (reactionArea.PositionGroups.Count < 1)
                    return false;
                return true;
            }
        }

        public ReadOnlyCollection<Encoding> EncodingTypes
        {
            get
            {
                // Returns a read-only wrapper, so callers cannot change the list.
                return this._encodingTypes.AsReadOnly();
            }
        }

        /// <summary>
        /// Encoding
        /// </summary>
        public Encoding SelectedEncoding
        {
            get
            {
                // With nothing selected, the first list entry, Encoding.Default, is returned.
                if (_selectedEncoding == null) return _encodingTypes[0];
                return _selectedEncoding;
            }
            set
            {
                if (_selectedEncoding == value)
                    return;
                _selectedEncoding = value;
                RaisePropertyChanged("SelectedEncoding");
                // Validate file to use new encoding.
                string exportFilename = ExportFilename;
                // Clearing and restoring the name raises ExportFilename change notifications and
                // clears ExportFilenameValidated. If the name is already empty, both sets return
                // early and nothing changes.
                ExportFilename = "";
                ExportFilename = exportFilename;

            }
        }

        public PlateViewModel SelectedPlateToExport
        {
            get
            {
                return this._selectedExportPlate;
            }
            set
            {
                if (this._selectedExportPlate == value)
                    return;
                this._selectedExportPlate = value;
                RaisePropertyChanged("SelectedPlateToExport");
            }
        }

        public ReadOnlyCollection<PlateViewModel> PlateExportList
        {
            get
            {
                return this._plateExportList.AsReadOnly();
            }
        }

        /// <summary>
        /// Window title
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return this._moduleTexts.GetText("ReactionExportFilter", "Reaction Export Filter");
            }
        }

        /// <summary>
        /// Gets or sets the export file path.
        /// </summary>
        /// <value>The target directory.</value>
        public string ExportFilename
        {
            get { return _exportFilename; }
            set
            {
                if (_exportFilename == value)
                    return;

                _exportFilename = value;
                RaisePropertyChanged("ExportFilename");
                // Any new value, including one typed by hand, needs validation again, so the
                // export command asks before overwriting an existing file.
                _exportFilenameValidated = false;
            }
        }

        public bool ExportFilenameValidated
        {
            get { return _exportFilenameValidated; }
            set { _exportFilenameValidated = value; }
        }

        public void RefreshDependencyProperty(string propName)
        {
            // Lets the commands raise change notifications for properties of this view model, such
            // as their own command property.
            RaisePropertyChanged(propName);
        }

        public void Close()
        {
            this.ViewCore.Close();
        }

        public ObservableCollection<ExportCompositionCbxViewModel> ExportCompositionList
        {
            get
            {
                return this._exportCompositionList;
            }
        }

        public ExportCompositionCbxViewModel SelectedExportComposition
        {
            get 
            { 
                return this._selectedExportComposition; 
            }
            set
            {
                // Reference comparison: selecting the same item again raises no notification.
                if (this._selectedExportComposition == value)
                    return;
                this._selectedExportComposition = value;
                RaisePropertyChanged("SelectedExportComposition");
            }
        }
    }
}
