using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.Dilution;
using Draviza.Piro.ViewModels.ApplicationCommands.Normalization;
using Draviza.Piro.ViewModels.ApplicationCommands.Standard;
using Draviza.Piro.ViewModels.ApplicationCommands.Storage;
using Draviza.Piro.ViewModels.ViewModels.WrapperViewModels;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The deck's view model: the workspace element that draws the deck, its context menu (built
    /// from the selection each time it opens) and the commands of that menu.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class PlatesViewModel : ViewModel<IPlatesView>
    {
        /// <summary>
        /// The application controller supplies the selection the menu is built from and is handed
        /// to every command below.
        /// </summary>
        private readonly IApplicationController _applicationController;
        private readonly IPlateRepository _plateRepository;
        /// <summary>
        /// Set by RecreateContextMenu and cleared on the next write to IsContextMenuOpen, so a menu
        /// built for given items survives one opening at most.
        /// </summary>
        private bool _isContextMenuOpen;
        private bool _isContextMenuPrepared;
        private bool _isToolTipOpen;
        /// <summary>
        /// Starts as an empty collection so a binding to ContextMenuViewModels never sees null
        /// before the first menu is built.
        /// </summary>
        private ReadOnlyCollection<PlatesRendererContextMenuViewModel> _contextMenuViewModels = new List<PlatesRendererContextMenuViewModel>().AsReadOnly();

        [ImportingConstructor]
        public PlatesViewModel(IPlatesView view, IApplicationController applicationController, IPlateRepository plateRepository)
            : base(view)
        {
            _applicationController = applicationController;
            _plateRepository = plateRepository;
            // The view gets this instance directly. With the Shared policy, every importer holds
            // the same view model, so the menu state is shared too.
            view.ViewModel = this;

            // Each command is created once here and never replaced, so the command properties
            // raise no change notifications.
            NewDefaultProjectCommand = new DefaultProjectCreateApplicationCommand(applicationController);
            NewProjectCommand = new NewProjectApplicationCommand(applicationController);
            OpenProjectCommand = new OpenProjectApplicationCommand(applicationController);
            AddPlateCommand = new AddPlateChildApplicationCommand(applicationController);
            // Two property names expose one command instance, so whatever state that command holds
            // is common to both bindings.
            AddPlateTopLevelCommand = AddPlateCommand;
            AddFunctionCommand = new FunctionalAreaSelectedApplicationCommand(applicationController);
            // As above, one instance serves both names.
            FunctionalAreaAddApplicationCommand = AddFunctionCommand;
            RemoveFunctionCommand = new FunctionalAreaRemoveAppCmd(applicationController);
            SetTipStateCommand = new TipsMarkAvailableUnavailableApplicationCommand(applicationController);
            AddSamplesToGroupCommand = new SamplesAddToExistingSampleGroupAppCmd(applicationController);
            RemoveSamplesFromGroupCommand = new SampleGroupRemoveSamplesAppCmd(applicationController);
            CreateSampleGroupCommand = new SampleGroupCreateAppCmd(applicationController);
            AddReactionContentToReactionGroupCommand = new ReactionDefinitionAddPositionsAppCmd(applicationController);
            CreateReactionGroupCommand = new ReactionDefinitionAddApplicationCommand(applicationController);
            CreateStandardCommand = new StandardCreateAppCmd(applicationController);
            AddPositionToStandard = new StandardsAddToExistingStandardDefinitionAppCmd(applicationController);
            StandardGroupCreateAppCmd = new StandardGroupCreateAppCmd(applicationController);
            AddStandardPositionToStandardGroupTopLevel = new StandardGroupAddStandardContentsTopLevelAppCmd(applicationController);
            AddStandardPositionToStandardGroupChildLevel = new StandardGroupAddStandardContentsSubLevelAppCmd(applicationController);
            RemoveStandardPositionFromStandardGroupTopLevel = new StandardGroupRemoveStandardContentsTopLevelAppCmd(applicationController);
            RemoveStandardPositionFromStandardGroupChildLevel = new StandardGroupRemoveStandardContentsSubLevelAppCmd(applicationController);
            NormalizationAddPositionFirstLevelCommand = new NormalizationAddPositionFirstLevelApplicationCommand(applicationController);
            NormalizationAddPositionToDefinitionCommand = new NormalizationAddPositionToSelectedDefinitionApplicationCommand(applicationController);
            NormalizationRemovePositionCommand = new NormalizationRemovePositionApplicationCommand(applicationController);
            NormalizationCreateFormCopyCommand = new NormalizationDefinitionCreateFormCopyAppCmd(applicationController);
            DilutionAddPositionFirstLevelCommand = new DilutionAddPositionFirstLevelAppCmd(applicationController);
            DilutionAddPositionToDefinitionCommand = new DilutionAddPositionToSelectedDefinitionAppCmd(applicationController);
            DilutionRemovePositionCommand = new DilutionDefinitionRemovePositionAppCmd(applicationController);
            StorageAddPositionToDefinitionAppCmd = new StorageAddPositionToDefinitionAppCmd(applicationController);
            ChangeRemoveTipRackCommand = new ChangeRemoveTipRackApplicationCommand(applicationController);
        }

        /// <summary>
        /// The element that draws the deck, for the view to show.
        /// </summary>
        public WorkspaceFrameworkElement WorkspaceFrameworkElement
        {
            // Resolved from the application context on every read; this class raises no change
            // notification for it.
            get { return ApplicationContext.Context().GetInstance<WorkspaceFrameworkElement>(); }
        }

        public ReadOnlyCollection<PlatesRendererContextMenuViewModel> ContextMenuViewModels
        {
            get { return _contextMenuViewModels; }
        }

        /// <summary>
        /// Opening the menu builds it for the current selection, unless RecreateContextMenu just
        /// built it for other items.
        /// </summary>
        public bool IsContextMenuOpen
        {
            get { return _isContextMenuOpen; }
            set
            {
                // Closing also clears the flag, so a menu prepared but never opened is dropped.
                // The next opening rebuilds from the selection.
                if (value && !_isContextMenuPrepared)
                    RecreateContextMenu(_applicationController.SelectedItems);
                _isContextMenuPrepared = false;
                _isContextMenuOpen = value;
                // Raised on every write, even when the value is unchanged.
                RaisePropertyChanged("IsContextMenuOpen");
            }
        }

        /// <summary>
        /// Only ResetToolTip writes the field, and it writes false.
        /// </summary>
        public bool IsToolTipOpen
        {
            get { return _isToolTipOpen; }
        }

        /// <summary>
        /// True when everything selected is a position holding a tip (also when nothing is).
        /// </summary>
        public bool AreOnlyTipsSelected
        {
            // The exact type must be Position, so an instance of a subclass of Position makes this
            // false. All() stops at the first item that fails.
            get { return _applicationController.SelectedItems.All(item => item.GetType() == typeof(Position) && ((Position)item).Allocation is Tip); }
        }

        /// <summary>
        /// Builds the context menu for the given items, e.g. the positions of a dragged area.
        /// </summary>
        public void RecreateContextMenu(IEnumerable<ModelBase> items)
        {
            // ToList takes a snapshot, so later changes to the given sequence or to the selection
            // leave this menu as built.
            _contextMenuViewModels = new PlatesRendererContextMenuViewModelWrapper(items.ToList(), _plateRepository, this, _applicationController,
                ApplicationContext.Context().GetInstance<MainWindowViewModel>()).ViewModels;
            // Set only after the entries exist, so the IsContextMenuOpen setter keeps them instead
            // of rebuilding from the selection.
            _isContextMenuPrepared = true;
            // The collection is replaced, not changed in place, so bindings learn of the new
            // entries only through this notification.
            RaisePropertyChanged("ContextMenuViewModels");
        }

        /// <summary>
        /// Lets code outside the class refresh bindings such as AreOnlyTipsSelected, which notify
        /// nothing themselves.
        /// </summary>
        public void RaisePropertyChangedExternal(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        public void ResetToolTip()
        {
            // Raises the notification even when the tool tip was already closed.
            _isToolTipOpen = false;
            RaisePropertyChanged("IsToolTipOpen");
        }

        public ICommand NewDefaultProjectCommand { get; private set; }
        public ICommand NewProjectCommand { get; private set; }
        public ICommand OpenProjectCommand { get; private set; }
        public ICommand AddPlateCommand { get; private set; }
        public ICommand AddPlateTopLevelCommand { get; private set; }
        public ICommand AddFunctionCommand { get; private set; }
        public ICommand FunctionalAreaAddApplicationCommand { get; private set; }
        public ICommand RemoveFunctionCommand { get; private set; }
        public ICommand SetTipStateCommand { get; private set; }
        public ICommand AddSamplesToGroupCommand { get; private set; }
        public ICommand RemoveSamplesFromGroupCommand { get; private set; }
        public ICommand CreateSampleGroupCommand { get; private set; }
        public ICommand AddReactionContentToReactionGroupCommand { get; private set; }
        public ICommand CreateReactionGroupCommand { get; private set; }
        public ICommand CreateStandardCommand { get; private set; }
        public ICommand AddPositionToStandard { get; private set; }
        public ICommand StandardGroupCreateAppCmd { get; private set; }
        public ICommand AddStandardPositionToStandardGroupTopLevel { get; private set; }
        public ICommand AddStandardPositionToStandardGroupChildLevel { get; private set; }
        public ICommand RemoveStandardPositionFromStandardGroupTopLevel { get; private set; }
        public ICommand RemoveStandardPositionFromStandardGroupChildLevel { get; private set; }
        public ICommand NormalizationAddPositionFirstLevelCommand { get; private set; }
        public ICommand NormalizationAddPositionToDefinitionCommand { get; private set; }
        public ICommand NormalizationRemovePositionCommand { get; private set; }
        public ICommand NormalizationCreateFormCopyCommand { get; private set; }
        public ICommand DilutionAddPositionFirstLevelCommand { get; private set; }
        public ICommand DilutionAddPositionToDefinitionCommand { get; private set; }
        public ICommand DilutionRemovePositionCommand { get; private set; }
        public ICommand StorageAddPositionToDefinitionAppCmd { get; private set; }
        public ICommand ChangeRemoveTipRackCommand { get; private set; }
    }
}
