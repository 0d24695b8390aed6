/*
 * Lists the groups of the reaction area and adds two switches: one filters the list in this pane,
 * the other changes the area itself. The hide switch lives only in this pane and is applied each
 * time LoadItems runs. The auto-arrange switch is read from the project's reaction area and
 * changed through an undoable command that gets the old value and the new one.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The reactions of the project (those on no position may be hidden) and whether the reaction
    /// area is arranged automatically (ReactionAreaUpdateAutoArrangeCommand).
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailReactionAreaViewModel : DetailListViewModel
    {
        private bool _shouldHideUnusedReactions;

        [ImportingConstructor]
        public DetailReactionAreaViewModel(IDetailReactionAreaView view, IApplicationController applicationController)
            : base(view, applicationController, GroupsOf<ReactionArea>)
        {
        }

        public bool ShouldHideUnusedReactions
        {
            get { return _shouldHideUnusedReactions; }
            set
            {
                _shouldHideUnusedReactions = value;
                Refresh();
            }
        }

        public bool IsAutoArrange
        {
            get { return Project.FindFunctionalArea<ReactionArea>().IsAutoArrange; }
            set { Execute(new ReactionAreaUpdateAutoArrangeCommand(IsAutoArrange, value, _applicationController, this)); }
        }

        protected override IEnumerable<ModelBase> LoadItems()
        {
            // When hiding is off, the || short-circuits and no cast is made; when it is on, a
            // reaction is kept only if it has at least one position, so one with zero positions
            // drops out.
            return base.LoadItems().Where(reaction => !_shouldHideUnusedReactions || ((PositionGroup)reaction).Positions.Count > 0);
        }
    }
}
