/*
 * Backs a dialog that collects CSV export settings for reaction data and hands itself to the
 * export, save and close commands. The constructor first sets the semicolon separator and
 * all-columns options, then creates the three commands, then runs Init to fill the encoding list
 * and load the reaction plates from the current project. The option properties form radio-style
 * groups: checking one separator or one column mode clears its siblings. Those setters raise
 * change notification for every property. Close shuts the view and then releases the plate
 * collection through CleanUp.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Timers;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardExportFilters.TextExportFilter.View.Interface;
using Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel.ApplicationCommands;
using Draviza.Piro.ViewModels;
using Draviza.Piro.ViewModels.Containers;
using Draviza.Piro.ViewModels.ViewModels.DomainViewModels;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Draviza.Piro.StandardExportFilters.TextExportFilter.ViewModel
{
    /// <summary>
    /// MEF creates a new instance for each import, so every dialog gets its own option state and
    /// plate collection.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class CSVExportViewModel : ViewModel<ICSVExportView>, ICleanupable
    {
        protected IApplicationController _applicationController;
        protected IReactionExportFilter _reactionExportFilter;
        /// <summary>
        /// The four separator flags are kept mutually exclusive by their setters, but clearing one
        /// never checks another, so all four can be false at once.
        /// </summary>
        protected bool _isTabSeparatorChecked;
        protected bool _isSemicolonSeparatorChecked;
        protected bool _isCommaSeparatorChecked;
        protected bool _isOtherSeparatorChecked;
        /// <summary>
        /// Only true while the other-separator option is checked; IsOtherSeparatorChecked drives
        /// it.
        /// </summary>
        protected bool _isOtherSeparatorCharEnabled;
        protected bool _isFileHasHeadersChecked;
        protected bool _isFileHasPlateInfosChecked;
        /// <summary>
        /// Paired with _isSingleReactionColumnChecked the same way the separator flags are paired.
        /// </summary>
        protected bool _isAllReactionColumnsChecked;
        protected bool _isSingleReactionColumnChecked;
        /// <summary>
        /// These two flags are linked by their setters, which also update the filter's
        /// processed-samples-only switch.
        /// </summary>
        protected bool _isExportEverythingChecked;
        protected bool _isFilterOnPipettedSamplesChecked;
        protected PlateViewModelObservableCollection _plateViewModelObservableCollection;
        /// <summary>
        /// Filled by Init; index 0 is always Encoding.Default, which SelectedEncoding falls back
        /// to.
        /// </summary>
        protected List<Encoding> _encodingTypes;
        protected Encoding _selectedEncoding;

        public ICommand ExportReactionsApplicationCommand
        {
            get;
            set;
        }

        public ICommand SaveFileApplicationCommand
        {
            get;
            set;
        }

        public ICommand CloseViewApplicationCommand
        {
            get;
            set;
        }
        
        /// <summary>
        /// The command objects receive this instance, so they read the option properties below when
        /// executed.
        /// </summary>
        [ImportingConstructor]
        public CSVExportViewModel(ICSVExportView view, IApplicationController appCtrl)
            : base(view)
        {
            _applicationController = appCtrl;
            _plateViewModelObservableCollection = new PlateViewModelObservableCollection();
            // These setters run before Init and raise notifications; the separator setter's
            // clearing of the other flags has no effect here because they all start false.
            IsSemicolonSeparatorChecked = true;
            IsAllReactionColumnsChecked = true;
            ExportReactionsApplicationCommand = new ExportReactionsAppCmd(_applicationController, this);
            // The save command is given a path string alongside the controller and this view
            // model.
            SaveFileApplicationCommand = new SaveFileApplicationCmd(_applicationController, this, @"\Settings\StandardExportFilters\CSVExportFilter");
            CloseViewApplicationCommand = new CloseExportViewApplicationCommand(_applicationController, this);

            // Init is virtual and runs from the constructor, so an override runs before a derived
            // class's own constructor body.
            Init();
        }
                
        /// <summary>
        /// Only the plate collection needs releasing; Close calls this right after closing the
        /// view.
        /// </summary>
        public void CleanUp()
        {
            if(_plateViewModelObservableCollection != null)
            {
                _plateViewModelObservableCollection.CleanUp();
            }
        }

        /// <summary>
        /// Field initializer, so it is set before the constructor body and Init run; each GetText
        /// call pairs a key with an English text.
        /// </summary>
        protected ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "CSVExportViewModel");

        /// <summary>
        /// Initializes the viewmodel with the encoding types and the reaction plates.
        /// </summary>
        public virtual void Init()
        {
            // Instatiate respective lists of encoding types.
            _encodingTypes = new List<Encoding>();
            // Added first so that SelectedEncoding can return index 0 when nothing has been
            // chosen.
            _encodingTypes.Add(Encoding.Default);
            EncodingInfo[] encodingList = Encoding.GetEncodings();
            foreach(EncodingInfo encodingInfo in encodingList)
            {
                _encodingTypes.Add(encodingInfo.GetEncoding());
            }

            // Instatiate list with reaction plates
            InitPlateList();                        
            // With no reaction plates the selection stays unset rather than indexing an empty
            // collection.
            if(_plateViewModelObservableCollection.Count > 0)
            {
                _plateViewModelObservableCollection.SelectedPlateViewModel = _plateViewModelObservableCollection[0];
            }
        }

        protected virtual void InitPlateList()
        {
            // Each link from project to robot to base plate is checked, so a project without a
            // robot or base plate leaves the collection empty.
            if(_applicationController.GetCurrentProject() != null
                && _applicationController.GetCurrentProject().Robot != null
                && _applicationController.GetCurrentProject().Robot.BasePlate != null)
            {
                // Keeps only plates that carry a ReactionArea; for example, a base plate with four
                // plates of which two hold reaction areas yields a list of two.
                List<Plate> reactionPlates = _applicationController.GetCurrentProject().Robot.BasePlate.Plates.Where(p => p.HasFunctionalArea<ReactionArea>()).ToList();
                _plateViewModelObservableCollection.InitPlates(reactionPlates);
            }
        }

        /// <summary>
        /// The dialog result returned by the view is discarded.
        /// </summary>
        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }        
        
        /// <summary>
        /// Reads and writes the collection's own selection, so the list binding and this property
        /// stay in step.
        /// </summary>
        public PlateViewModel SelectedPlateViewModel
        {
            get 
            {
                return _plateViewModelObservableCollection.SelectedPlateViewModel;
            }
            set
            {
                _plateViewModelObservableCollection.SelectedPlateViewModel = value;
            }
        }
        
        /// <summary>
        /// Must be assigned before IsExportEverythingChecked or IsFilterOnPipettedSamplesChecked is
        /// set to true, because those setters write to it.
        /// </summary>
        public IReactionExportFilter ReactionExportFilter
        {
            get
            {
                return _reactionExportFilter;
            }
            set
            {
                _reactionExportFilter = value;
            }
        }

        /// <summary>
        /// This property bound to a dummy control to be updated when the skeleton of the export filter has to be rebuilt.
        /// </summary>
        public string DummyKeyTranslationMethod
        {
            // Always yields null; RefreshDependencyProperty can raise a change notification for
            // this name.
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Starts empty and counted as validated; any later change to ExportFilename clears the
        /// validated flag.
        /// </summary>
        protected string _exportFilename = "";

        protected bool _exportFilenameValidated = true;

        /// <summary>
        /// Indicates whether the file has data header.
        /// </summary>
        public bool IsFileHasHeadersChecked
        {
            get
            {
                return _isFileHasHeadersChecked;
            }
            set
            {
                // Skipping equal values avoids redundant notifications; the same guard appears in
                // most setters below.
                if(_isFileHasHeadersChecked == value)
                {
                    return;
                }
                _isFileHasHeadersChecked = value;
                RaisePropertyChanged("IsFileHasHeadersChecked");                
            }
        }

        /// <summary>
        /// Indicates whether to export plate information.
        /// </summary>
        public virtual bool IsFileHasPlateInfosChecked
        {
            get
            {
                return _isFileHasPlateInfosChecked;
            }
            set
            {
                if(_isFileHasPlateInfosChecked == value)
                {
                    return;
                }
                _isFileHasPlateInfosChecked = value;
                RaisePropertyChanged("IsFileHasPlateInfosChecked");
            }
        }

        /// <summary>
        /// Indicates whether the project contains reaction definitions.
        /// </summary>
        public bool DoReactionDefinitionsExist
        {
            get
            {
                // False both when the project has no ReactionArea and when that area holds no
                // position groups.
                ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
                if(reactionArea == null)
                {
                    return false;
                }
                if(reactionArea.PositionGroups.Count < 1)
                {
                    return false;
                }
                return true;
            }
        }

        public ReadOnlyCollection<Encoding> EncodingTypes
        {
            get
            {
                // A read-only wrapper over the live list, so callers cannot add or remove
                // encodings.
                return _encodingTypes.AsReadOnly();
            }
        }
        

        public Encoding SelectedEncoding
        {
            get
            {
                // Before any selection, the first list entry, Encoding.Default, is reported as the
                // selection.
                if(_selectedEncoding == null)
                {
                    return _encodingTypes[0];
                }
                return _selectedEncoding;
            }
            set
            {
                if(_selectedEncoding == value)
                {
                    return;
                }
                _selectedEncoding = value;
                RaisePropertyChanged("SelectedEncoding");

                // Clearing and restoring the name raises ExportFilename notifications twice and
                // marks it unvalidated, so an encoding change forces the filename to be checked
                // again; with "a.csv" both sets take effect, but an empty name hits the early
                // return both times and keeps the validated flag.
                string filename = ExportFilename;
                ExportFilename = "";
                ExportFilename = filename;
            }
        }

        /// <summary>
        /// Title of the export filter's viewcore.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                // The second argument is the English title passed with the lookup key.
                return _moduleTexts.GetText("ReactionExportFilter", "Reaction Export Filter");
            }
        }

        /// <summary>
        /// Filename for the exported text file.
        /// </summary>
        public string ExportFilename
        {
            get
            {
                return _exportFilename;
            }
            set
            {
                if(_exportFilename == value)
                {
                    return;
                }
                _exportFilename = value;
                RaisePropertyChanged("ExportFilename");
                // Any edit, including the clear-and-restore from SelectedEncoding, requires the
                // save command to validate again.
                _exportFilenameValidated = false;                
            }
        }

        /// <summary>
        /// Indicates whether the export filename has been validated.
        /// </summary>
        public bool ExportFilenameValidated
        {
            get
            {
                return _exportFilenameValidated;
            }
            // No notification is raised here; the value is only read back by code.
            set
            {
                _exportFilenameValidated = value;
            }
        }

        /// <summary>
        /// Indicates whether the tabulator should be used as separator.
        /// </summary>
        public bool IsTabSeparatorChecked
        {
            get
            {
                return _isTabSeparatorChecked;
            }
            set
            {
                if(_isTabSeparatorChecked == value)
                {
                    return;
                }
                _isTabSeparatorChecked = value;
                // Unchecking leaves the other separators untouched; checking clears them, and
                // their setters then return early or clear only their own flag, so the recursion
                // ends after one level.
                if (_isTabSeparatorChecked)
                {
                    IsOtherSeparatorChecked = false;
                    IsSemicolonSeparatorChecked = false;
                    IsCommaSeparatorChecked = false;
                }                
                // A null property name tells bindings that every property changed, so all radio
                // buttons refresh together.
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Indicates whether the semicolon should be used as separator.
        /// </summary>
        public bool IsSemicolonSeparatorChecked
        {
            get
            {
                return _isSemicolonSeparatorChecked;
            }
            set
            {
                if (_isSemicolonSeparatorChecked == value)
                {
                    return;
                }
                _isSemicolonSeparatorChecked = value;
                // Same exclusion rule as the tab separator: checking clears the other three.
                if(_isSemicolonSeparatorChecked)
                {
                    IsOtherSeparatorChecked = false;
                    IsTabSeparatorChecked = false;
                    IsCommaSeparatorChecked = false;
                }
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Indicates whether the comma should be used as separator.
        /// </summary>
        public bool IsCommaSeparatorChecked
        {
            get
            {
                return _isCommaSeparatorChecked;
            }
            set
            {
                if(_isCommaSeparatorChecked == value)
                {
                    return;
                }
                _isCommaSeparatorChecked = value;
                // Same exclusion rule again; setting a sibling to false never re-enters this
                // setter with true.
                if (_isCommaSeparatorChecked)
                {
                    IsOtherSeparatorChecked = false;
                    IsTabSeparatorChecked = false;
                    IsSemicolonSeparatorChecked = false;
                }
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Indicates whether any other character should be used as separator.
        /// </summary>
        public bool IsOtherSeparatorChecked
        {
            get
            {
                return _isOtherSeparatorChecked;
            }
            set
            {
                if(_isOtherSeparatorChecked == value)
                {
                    return;        
                }
                _isOtherSeparatorChecked = value;
                // The free-text separator box is enabled exactly while this option is checked.
                if (!_isOtherSeparatorChecked)
                {
                    IsOtherSeparatorCharEnabled = false;
                }
                else
                {
                    // Enabling comes before clearing the other separators; their setters do not
                    // touch this flag.
                    IsOtherSeparatorCharEnabled = true;
                    IsTabSeparatorChecked = false;
                    IsSemicolonSeparatorChecked = false;
                    IsCommaSeparatorChecked = false;
                }
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Indicates whether entering a user-defined separator char should be enabled.
        /// </summary>
        public bool IsOtherSeparatorCharEnabled
        {
            get
            {
                return _isOtherSeparatorCharEnabled;
            }
            set
            {
                if(_isOtherSeparatorCharEnabled == value)
                {
                    return;
                }
                // Only this property is announced, unlike the separator setters which refresh
                // everything.
                _isOtherSeparatorCharEnabled = value;
                RaisePropertyChanged("IsOtherSeparatorCharEnabled");
            }
        }

        protected string _otherSeparatorChar = "";

        /// <summary>
        /// User-defined separator.
        /// </summary>
        public string OtherSeparatorChar
        {
            get
            {
                return _otherSeparatorChar;
            }
            set
            {
                // No length check is made here; a value of any length, including empty, is stored.
                if(_otherSeparatorChar == value)
                {
                    return;
                }
                _otherSeparatorChar = value;
                RaisePropertyChanged("OtherSeparatorChar");
            }
        }

        /// <summary>
        /// Indicates whether all reactions columns should be exported.
        /// </summary>
        public bool IsAllReactionColumnsChecked
        {
            get
            {
                return _isAllReactionColumnsChecked;
            }
            set
            {
                if(_isAllReactionColumnsChecked == value)
                {
                    return;
                }
                _isAllReactionColumnsChecked = value;
                // Clearing this option does not check the single-column option, so both can end up
                // false.
                if(_isAllReactionColumnsChecked)
                {
                    IsSingleReactionColumnChecked = false;
                }
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Indicates whether only one reaction column should be exported.
        /// </summary>
        public bool IsSingleReactionColumnChecked
        {
            get
            {
                return _isSingleReactionColumnChecked;
            }
            set
            {
                if(_isSingleReactionColumnChecked == value)
                {
                    return;
                }
                _isSingleReactionColumnChecked = value;
                // Mirrors IsAllReactionColumnsChecked: checking one clears the other.
                if(_isSingleReactionColumnChecked)
                {
                    IsAllReactionColumnsChecked = false;
                }
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// Indicates whether the controls for plate information export should be shown.
        /// </summary>
        public virtual bool IsExportPlateInfoVisible
        {
            get
            {
                // Always true here; the property is virtual so subclasses can hide the plate-info
                // controls.
                return true;
            }
        }

        /// <summary>
        /// Contains reaction definitions.
        /// </summary>
        public virtual ReadOnlyCollection<ReactionDefinition> ExistingReactionDefinitions 
        {
            get
            {
                ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
                // A missing area, a null group list or an empty one all give an empty read-only
                // list instead of null.
                if(reactionArea == null
                        || reactionArea.PositionGroups == null
                        || reactionArea.PositionGroups.Count < 1)
                {
                    return new List<ReactionDefinition>().AsReadOnly();
                }
                List<ReactionDefinition> existingReactionDefintions = new List<ReactionDefinition>();
                // Each position group is converted with an as-cast, so the list has exactly as
                // many entries as the area has position groups.
                existingReactionDefintions = reactionArea.PositionGroups.Select(sg => sg as ReactionDefinition).ToList();
                return existingReactionDefintions.AsReadOnly();
            }
        }

        /// <summary>
        /// Refreshes a dependency property.
        /// </summary>
        /// <param name="propName">Name of the dependency property.</param>
        public void RefreshDependencyProperty(string propName)
        {
            // Lets command or view code trigger a binding refresh for a named property, such as
            // DummyKeyTranslationMethod.
            RaisePropertyChanged(propName);
        }

        public virtual bool ShouldShowReactionPlateList
        {
            get
            {
                // Always false here; the virtual hook lets subclasses show the reaction plate
                // list.
                return false;
            }
        }

        public void Close()
        {
            // The view is closed before the plate collection is cleaned up.
            ViewCore.Close();
            CleanUp();
        }

        /// <summary>
        /// Exposes the same collection whose selection SelectedPlateViewModel reads and writes.
        /// </summary>
        public PlateViewModelObservableCollection PlateExportList
        {
            get
            {
                return _plateViewModelObservableCollection;
            }
        }

        public virtual Visibility ExportFilterOnPipettedSamplesVisibility
        {
            get
            {
                // Always visible here; subclasses can override it to hide the pipetted-samples
                // filter.
                return Visibility.Visible;
            }
        }

        public Visibility ExportFilterOptionsInfoToolTipVisibility
        {
            get
            {
                // Projects with CurrentVersion 3 or higher hide the tooltip; for version 2 it
                // stays visible to explain why no sample filter information exists.
                if(_applicationController.GetCurrentProject().CurrentVersion >= 3)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public string ExportFilterOptionsInfoToolTip
        {
            get
            {
                return _moduleTexts.GetText("NoFilterOnSampleInformationAvailable", "The loaded project does not contain any filter information because it was executed with an older easySTREAM version.");
            }
        }

        public bool IsFilterOnSamplesOptionEnabled
        {
            get
            {
                // Uses the same version threshold as the tooltip, so the option is enabled exactly
                // when the tooltip is hidden.
                if(_applicationController.GetCurrentProject().CurrentVersion >= 3)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsExportEverythingChecked
        {
            get
            {
                return _isExportEverythingChecked;                
            }
            set
            {
                // This setter has no equality guard, so every assignment raises a notification.
                _isExportEverythingChecked = value;
                if(_isExportEverythingChecked)
                {
                    // The other option's backing field is written directly, so no notification is
                    // raised for IsFilterOnPipettedSamplesChecked here.
                    _isFilterOnPipettedSamplesChecked = false;
                    // Unchecking this option leaves the filter's processed-samples switch
                    // unchanged.
                    _reactionExportFilter.IsFilterOnProcessedSamplesOnly = false;
                }
                RaisePropertyChanged("IsExportEverythingChecked");
            }
        }

        public bool IsFilterOnPipettedSamplesChecked
        {
            get
            {
                return _isFilterOnPipettedSamplesChecked;
            }
            set
            {
                // Also unguarded; checking it clears the export-everything field directly and sets
                // the filter to processed samples only.
                _isFilterOnPipettedSamplesChecked = value;
                if(_isFilterOnPipettedSamplesChecked)
                {
                    _isExportEverythingChecked = false;
                    _reactionExportFilter.IsFilterOnProcessedSamplesOnly = true;
                }
                RaisePropertyChanged("IsFilterOnPipettedSamplesChecked");
            }
        }

        public Visibility ReactionExportFormatVisibility
        {
            get
            {
                // Always visible; unlike the neighbouring visibility properties it is not virtual.
                return Visibility.Visible;
            }
        }
    }
}
