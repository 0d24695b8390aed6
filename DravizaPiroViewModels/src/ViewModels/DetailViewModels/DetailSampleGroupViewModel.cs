/*
 * Binds the sample group pane to the selected group. Name and viscosity are editable through one
 * undoable group command, tip changing and position count are shown read-only, and the group's
 * samples appear as a selectable row list. After each data change, Refresh rebuilds the rows from
 * the group's content list, keeping earlier selections, and then has the view reread every value.
 * Name edits must pass the sample group validator before any change is made.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The selected sample group: its name and viscosity (UpdateContentGroupCommand; a name the
    /// validator rejects is refused) and its samples. The samples selected in the list are
    /// highlighted; the highlighted samples are the ones RemoveSamplesCommand takes out of the
    /// group.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailSampleGroupViewModel : DetailItemViewModel<SampleGroup>
    {
        /// <summary>
        /// Readonly and only ever cleared and refilled, so the view's binding to SamplesList keeps
        /// the same collection.
        /// </summary>
        private readonly ObservableCollection<DetailListItemViewModel> _samplesList = new ObservableCollection<DetailListItemViewModel>();

        [ImportingConstructor]
        public DetailSampleGroupViewModel(IDetailSampleGroupView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
            SelectionChangedCommand = new SelectionChangedApplicationCommand(applicationController);
            RemoveSamplesCommand = new SampleGroupRemoveSamplesAppCmd(applicationController);
        }

        public ICommand SelectionChangedCommand { get; private set; }

        public ICommand RemoveSamplesCommand { get; private set; }

        public ObservableCollection<DetailListItemViewModel> SamplesList
        {
            get { return _samplesList; }
        }

        public string Name
        {
            get { return Item.DisplayName; }
            set
            {
                if (!IsRefused(GetValidator<SampleGroup>().ValidateName(value, Item)))
                {
                    // Update applies the new name to the live group through Edit and hands the
                    // command a clone taken just before.
                    Update(group => group.DisplayName = value);
                }
            }
        }

        public Viscosity Viscosity
        {
            get { return Item.Viscosity; }
            set { Update(group => group.Viscosity = value); }
        }

        /// <summary>
        /// No setter: this pane offers no way to change the flag.
        /// </summary>
        public bool DoChangeTipsOnDilutions
        {
            get { return Item.DoChangeTipsOnDilutions; }
        }

        public int PositionCount
        {
            // Counts the group's positions; the rows in SamplesList come from ContentList instead.
            get { return Item.Positions.Count; }
        }

        public void HighlightItems()
        {
            // Selected rows pass their wrapped sample to Highlight; with no row selected, an empty
            // list is still sent in a highlight command.
            Highlight(_samplesList.Where(sample => sample.IsSelected).Select(sample => sample.WrappedObject));
        }

        protected override void Refresh()
        {
            if (Item != null)
            {
                Refill(_samplesList, Item.ContentList.Select(sample => new DetailListItemViewModel(sample, _applicationController)));
            }
            base.Refresh();
        }

        private void Update(Action<SampleGroup> change)
        {
            Execute(new UpdateContentGroupCommand(Edit(Item, change), Item, _applicationController));
        }
    }
}
