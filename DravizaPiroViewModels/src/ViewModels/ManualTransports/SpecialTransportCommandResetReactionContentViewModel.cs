/*
 * Lets the user pick one reaction of the current project. Once one is picked, it builds a special
 * transport that resets that reaction's content, which the base class puts into the manual
 * transport list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views.SpecialTransportCommands;

namespace Draviza.Piro.ViewModels.ViewModels.ManualTransports
{
    /// <summary>
    /// Resets the content of one of the project's reactions.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class SpecialTransportCommandResetReactionContentViewModel : SpecialTransportAddViewModelBase<ISpecialTransportCommandResetReactionContentView>
    {
        [ImportingConstructor]
        public SpecialTransportCommandResetReactionContentViewModel(ISpecialTransportCommandResetReactionContentView view, IApplicationController appCtrl)
            : base(view, appCtrl)
        {
        }

        /// <summary>
        /// The reactions of the project's reaction area.
        /// </summary>
        public IEnumerable<ReactionDefinition> Reactions
        {
            get
            {
                // Read from the current project on each get, so a fresh list comes back every
                // time. A project without a reaction area gives an empty list, and position groups
                // that are not reaction definitions are left out.
                ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
                return reactionArea == null ? new List<ReactionDefinition>() : reactionArea.PositionGroups.OfType<ReactionDefinition>().ToList();
            }
        }

        public ReactionDefinition ReactionToReset { get; set; }

        public override Boolean CanAdd
        {
            // Nothing can be added or saved until a reaction is picked.
            get { return ReactionToReset != null; }
        }

        protected override FluidTransportCommandBase CreateTransport()
        {
            return new SpecialFluidTransportResetReactionContentCommand(ReactionToReset);
        }
    }
}
