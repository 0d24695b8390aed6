/*
 * Shared base of the dilution and normalization panes, which show one definition: the one
 * selected, or else the definition that holds the selected content's position, so selecting a
 * diluted well shows its definition. Each setter hands Update a validator key (null skips
 * validation), the new value and the change to make; Update checks the value against the current
 * definition and then runs the change as an undoable update command. Refresh rebuilds the
 * positions list before the base refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Waf.Applications;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Dilutions;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StorageViewModels;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The part common to the panes of a dilution and of a normalization (or of the definition of
    /// the selected content): name, units, diluent, mixing, aliquots, the order of the positions,
    /// and the positions. A change goes through DilutionDefinitionUpdatePropertiesUCmd; a value the
    /// definition's validator rejects is refused.
    /// </summary>
    public abstract class DetailDilutionBaseViewModel<T, TContent> : DetailItemViewModel<T> where T : DilutionBase where TContent : DilutionContent
    {
        /// <summary>
        /// Kept as one instance and refilled in place, so a view bound to PositionsList keeps
        /// seeing the current positions.
        /// </summary>
        private readonly ObservableCollection<PositionListItemViewModel> _positionsList = new ObservableCollection<PositionListItemViewModel>();

        protected DetailDilutionBaseViewModel(IView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        protected override T Item
        {
            get
            {
                // Resolved again on every read: a selected definition wins; otherwise a selected
                // content of type TContent leads through its well's position to the first group of
                // type T, and with neither selected the item is null.
                TContent content = Selected<TContent>();
                return Selected<T>() ?? (content == null ? null : content.Well.Position.PositionGroups.OfType<T>().FirstOrDefault());
            }
        }

        public string Name
        {
            get { return Item.DisplayName; }
            set { Update("displayname", value, dilution => dilution.DisplayName = value); }
        }

        public string ConcentrationUnits
        {
            get { return Item.ConcentrationUnits; }
            set { Update(null, value, dilution => dilution.ConcentrationUnits = value); }
        }

        public Diluent Diluent
        {
            get { return Item.Diluent; }
            set { Update(null, value, dilution => dilution.Diluent = value); }
        }

        public IEnumerable<Diluent> Diluents
        {
            get
            {
                // Empty when the project has no diluent area, so the list of choices is never
                // null.
                DiluentArea area = Project.FindFunctionalArea<DiluentArea>();
                return area == null ? Enumerable.Empty<Diluent>() : area.ContentList.OfType<Diluent>();
            }
        }

        public int CountMixing
        {
            get { return Item.CountMixing; }
            set { Update("countmixing", value, dilution => dilution.CountMixing = value); }
        }

        public bool ShouldCreateAliquot
        {
            get { return Item.ShouldCreateAliquot; }
            set { Update(null, value, dilution => dilution.ShouldCreateAliquot = value); }
        }

        public bool IsManualOrientation
        {
            get { return Item.IsManualOrientation; }
            set { Update(null, value, dilution => dilution.IsManualOrientation = value); }
        }

        public AreaOrientation Orientation
        {
            get { return Item.Orientation; }
            set { Update(null, value, dilution => dilution.Orientation = value); }
        }

        public VerticalOrientation VerticalOrientation
        {
            get { return Item.VerticalOrientation; }
            set { Update(null, value, dilution => dilution.VerticalOrientation = value); }
        }

        public HorizontalOrientation HorizontalOrientation
        {
            get { return Item.HorizontalOrientation; }
            set { Update(null, value, dilution => dilution.HorizontalOrientation = value); }
        }

        public ObservableCollection<PositionListItemViewModel> PositionsList
        {
            get { return _positionsList; }
        }

        protected override void Refresh()
        {
            // Nothing is refilled while no definition is resolved; the base refresh checks Item
            // again itself.
            if (Item != null)
            {
                PositionListItemViewModel.Refill(_positionsList, Item.Positions, position => new PositionListItemViewModel(position));
            }
            base.Refresh();
        }

        /// <param name="property">The property the validator checks the value for; null for none.</param>
        protected void Update(string property, object value, Action<T> change)
        {
            // The lowercase key names the validator's property, not this class's; the candidate
            // value is checked against the definition as it still is, and a refused value runs no
            // command.
            if (property != null && IsRefused(GetValidator<T>().ValidateProperty(property, value, Item)))
            {
                return;
            }
            // Item is passed alongside Edit's result; the change reaches the definition only
            // through Edit and this command, which makes it undoable.
            Execute(new DilutionDefinitionUpdatePropertiesUCmd(Item, Edit(Item, change), _applicationController));
        }
    }
}
