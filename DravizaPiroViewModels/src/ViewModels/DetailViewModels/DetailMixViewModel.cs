/*
 * Pane for the selected mix. Scalar setters go through Update, which validates under a lowercase
 * key (null skips validation) and runs a MixUpdateCommand; components are shown as row view models
 * rebuilt on each refresh, and adding, removing and multidispensing changes go through their own
 * commands. The pane is its own ISelectable: the view reports row selection through
 * SelectionChangedCommand, SelectedItems answers with the selected rows, and HighlightItems marks
 * their sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The selected mix: its settings (MixUpdateCommand; a value the mix validator rejects is
    /// refused), its components, which are added and removed here, and its alternative wells. The
    /// components selected in the list are the pane's selected items; their sources are
    /// highlighted.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailMixViewModel : DetailContentViewModel<Mix>, ISelectable
    {
        /// <summary>
        /// One collection kept for the pane's life and refilled in place, so the view's binding to
        /// ComponentsList stays attached.
        /// </summary>
        private readonly ObservableCollection<DetailMixComponentViewModel> _componentsList = new ObservableCollection<DetailMixComponentViewModel>();

        [ImportingConstructor]
        public DetailMixViewModel(IDetailMixView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
            SelectionChangedCommand = new SelectionChangedApplicationCommand(applicationController);
            // Item is read when the command runs, not here, so it adds to whichever mix is
            // selected then; the pane itself is handed over as well.
            AddComponentCommand = new DelegateCommand(() => Execute(new MixComponentCreateCommand(_applicationController, Item, this)));
            RemoveComponentCommand = new MixComponentRemoveAppCmd(applicationController);
        }

        public ICommand SelectionChangedCommand { get; private set; }

        public ICommand AddComponentCommand { get; private set; }

        /// <summary>
        /// Removes the first selected component; the parameter is this pane.
        /// </summary>
        public ICommand RemoveComponentCommand { get; private set; }

        public ObservableCollection<DetailMixComponentViewModel> ComponentsList
        {
            get { return _componentsList; }
        }

        /// <summary>
        /// What a component may take its fluid from.
        /// </summary>
        public IEnumerable<ITransportSource> Sources
        {
            // Read from the project's mix area on each get, so the choices follow changes to that
            // area.
            get { return Project.FindFunctionalArea<MixArea>().MixSources; }
        }

        public string Name
        {
            get { return Item.DisplayName; }
            set { Update("displayname", value, mix => mix.DisplayName = value); }
        }

        public string Id
        {
            get { return Item.Id; }
            set { Update("id", value, mix => mix.Id = value); }
        }

        public Viscosity Viscosity
        {
            get { return Item.Viscosity; }
            // Enumerated and boolean settings such as this one pass null and skip validation,
            // while every text and number field has a validator key.
            set { Update(null, value, mix => mix.Viscosity = value); }
        }

        public int VolumePerReaction
        {
            get { return Item.VolumePerReaction; }
            set { Update("volumeperreaction", value, mix => mix.VolumePerReaction = value); }
        }

        public int VolumeTotal
        {
            get { return Item.VolumeTotal; }
            set { Update("volumetotal", value, mix => mix.VolumeTotal = value); }
        }

        public MixVolumeDetection VolumeDetection
        {
            get { return Item.VolumeDetection; }
            set { Update(null, value, mix => mix.VolumeDetection = value); }
        }

        public int ReactionCount
        {
            get { return Item.ReactionCount; }
            set { Update("reactioncount", value, mix => mix.ReactionCount = value); }
        }

        public MixReactionCountDetection ReactionCountDetection
        {
            get { return Item.ReactionCountDetection; }
            set { Update(null, value, mix => mix.ReactionCountDetection = value); }
        }

        public int TransportLossCompensation
        {
            get { return Item.TransportLossCompensation; }
            set { Update("transportlosscompensation", value, mix => mix.TransportLossCompensation = value); }
        }

        public int CountMixingAtEnd
        {
            get { return Item.CountMixingAtEnd; }
            set { Update("countmixingatend", value, mix => mix.CountMixingAtEnd = value); }
        }

        public bool ShouldCarryOverFluidToAlternativeWells
        {
            get { return Item.ShouldCarryOverFluidToAlternativeWells; }
            set { Update(null, value, mix => mix.ShouldCarryOverFluidToAlternativeWells = value); }
        }

        /// <summary>
        /// Whether the components are dispensed by multidispensing: true for all, false for none,
        /// null for some. Setting it sets it on every component, as one undoable step.
        /// </summary>
        public bool? IsComponentMultidispensingEnabled
        {
            get { return Item.IsComponentMultidispensingEnabled; }
            set
            {
                // An indeterminate value, as a three-state check box may send, changes nothing.
                if (value == null)
                {
                    return;
                }
                // One command per component, grouped and executed together: a mix of three
                // components set to true yields three commands in one step. A mix with no
                // components executes an empty collection.
                var commands = new CUndoableCommandCollection();
                foreach (MixComponent component in Item.Components)
                {
                    commands.AddCommand(new MixComponentMultidispensingUpdateCmd(component, value.Value, _applicationController));
                }
                Execute(commands);
            }
        }

        public void HighlightItems()
        {
            // Each selected row's source is cast with as, so a source that is not a ModelBase is
            // passed on as null.
            Highlight(_componentsList.Where(component => component.IsSelected).Select(component => component.Source as ModelBase));
        }

        public IEnumerable<Object> SelectedItems()
        {
            // Returns the row view models themselves, unlike the list panes, which return the
            // wrapped model objects; ToList takes a snapshot.
            return _componentsList.Where(component => component.IsSelected).ToList();
        }

        public IEnumerable<Object> DeSelectedItems()
        {
            return _componentsList.Where(component => !component.IsSelected).ToList();
        }

        protected override void Refresh()
        {
            if (Item != null)
            {
                // New row view models are made on each refresh and Refill puts them into the kept
                // collection; base.Refresh checks Item again.
                Refill(_componentsList, Item.Components.Select(component => new DetailMixComponentViewModel(component, _applicationController)));
            }
            base.Refresh();
        }

        /// <param name="property">The property the validator checks the value for; null for none.</param>
        private void Update(string property, object value, Action<Mix> change)
        {
            // The candidate value is checked against the mix as it still is; a refused value
            // leaves the mix untouched and no command runs.
            if (property != null && IsRefused(GetValidator<Mix>().ValidateProperty(property, value, Item)))
            {
                return;
            }
            // Edit is evaluated before Item is read for the second argument; the change reaches
            // the mix only through Edit and this command, which makes it undoable.
            Execute(new MixUpdateCommand(Edit(Item, change), Item, _applicationController));
        }
    }
}
