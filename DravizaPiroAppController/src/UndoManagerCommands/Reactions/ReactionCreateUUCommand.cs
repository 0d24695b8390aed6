/*
 * Creates a reaction definition in the reaction area by reusing the storage creation command with
 * a reaction area type, a reaction definition and the base name "Reaction". Before the base steps
 * run, an area that holds only fixed reactions and does not auto arrange is switched to auto
 * arrange.
 */
using System;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionCreateUUCommand : StorageCreateUCommand
    {
        public ReactionCreateUUCommand(IApplicationController appController)
            : base(appController)
        {
        }

        /// <summary>
        /// Read by the base constructor to find the area, so it runs before this class's
        /// constructor body.
        /// </summary>
        protected override Type FunctionalAreaType
        {
            get { return typeof(ReactionArea); }
        }

        public override void Execute()
        {
            // ContentArea must be a ReactionArea here; the switch to auto arrange is outside the
            // base class's steps, and its UndoExecute does not reset it.
            if (((ContentArea as ReactionArea).OnlyFixedReactionsExisting == true) && ((ContentArea as ReactionArea).IsAutoArrange == false))
            {
                (ContentArea as ReactionArea).IsAutoArrange = true;
            }

            base.Execute();
        }

        protected override StorageDefinition CreateDefinition()
        {
            return new ReactionDefinition();
        }

        protected override string DefinitionBaseName
        {
            get { return "Reaction"; }
        }
    }
}
