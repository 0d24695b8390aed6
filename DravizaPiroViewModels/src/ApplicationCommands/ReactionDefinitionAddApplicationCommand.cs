/*
 * Creates a reaction definition from the current selection and runs it through the shared undo
 * manager. Execute picks the undo command: a tree request or a single selected reaction area gives
 * a plain reaction creation, while a selection of positions gives a sticky reaction over those
 * positions. CanExecute gates both paths. It refuses password-protected projects and accepts a
 * selection only when every position sits in an empty well. Failures are shown as dialogs: an
 * already-used position as an info text, and anything else as an error with its stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Common.Texts;
using Draviza.Common.Utils;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class ReactionDefinitionAddApplicationCommand : ApplicationCommandBase
    {
        #region Constructors

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="appCtrl">Zeiger auf den App.-Controller</param>
        public ReactionDefinitionAddApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
            //ok
        }

        #endregion

        #region ExecutableCommand

        public override void Execute(object parameter)
        {
            this.CheckCanExecute(parameter);
            try
            {
                CUndoableCommand uuCmd = null;
                // The literal parameter "fromTree" takes this path whatever is selected.
                if ((parameter != null && parameter.ToString().Equals("fromTree")) ||
                    (this._applicationController.SelectedItems.Count == 1 && this._applicationController.SelectedItems[0] is ReactionArea))
                    uuCmd = new ReactionCreateUUCommand(this._applicationController);
                else if (ListCompareTools.ContainsOnly(this._applicationController.SelectedItems, typeof(Position)))
                {
                    // Only Position items are gathered, in selection order, and handed to the
                    // sticky command.
                    var poss = new List<Position>();
                    foreach (ModelBase obj in this._applicationController.SelectedItems)
                        if (obj is Position)
                            poss.Add(obj as Position);

                    if (poss.Count < 1)
                        return;
                    // A selection that is neither "fromTree", a single reaction area nor positions
                    // only would leave uuCmd null; CanExecute refuses it.
                    uuCmd = new ReactionCreateStickyCommand(this._applicationController, poss, true);
                }

                CUndoManager uuMgr = CUndoManager.GetInstance();
		        // Running the command through the undo manager singleton makes the creation
		        // undoable.
		        uuMgr.Execute(uuCmd);
	        }
            catch(PositionAlreadyUsedException ex)
            {
                // The exception message is used as the text key, with the English sentence as the
                // fallback text.
                ModuleTextsCache cache = new ModuleTextsCache("Piro", "ApplicationController");
                string msg = cache.GetText(ex.Message, "Unable to create a fixed reaction definition.");
                this._applicationController.ShowInfoMessageDialog(msg);
                return;
            }
	        catch(Exception ex)
	        {
                this._applicationController.ShowErrorMessageDialog(ex.Message + "\n" + ex.StackTrace, null);
	        }
        }

        public override bool CanExecute(object parameter)
        {
            if (_applicationController.GetCurrentProject().IsPasswordProtected)
            {
                return false;
            }
            if (parameter != null && parameter.ToString().Equals("fromTree"))
                return true;
            ReadOnlyCollection<ModelBase> models = this._applicationController.SelectedItems;
            bool result = false;
            // Only positions and reaction areas may be selected; any other model type leaves the
            // result false.
            if (ListCompareTools.ContainsOnly(models, typeof(Position), typeof(ReactionArea)))
            {
                if (models.Count == 1 && models[0] is ReactionArea)
                    return true;
                // The flag is set by the first item that rules the selection out. That item is
                // either a reaction area among several items, or a position whose allocation is
                // not a well or is a well with content. Example: two positions in empty wells give
                // true; adding one filled well gives false.
                bool isSticky = false;
                foreach (ModelBase mdl in models)
                {
                    if (mdl is Position)
                    {
                        if ((mdl as Position).Allocation is Well &&
                            ((mdl as Position).Allocation as Well).Content == null)
                            continue;
                        isSticky = true;
                        break;
                    }
                    else
                    {
                        isSticky = true;
                        break;
                    }
                }
                if (!isSticky)
                    result = true;
            }
            return result;
        }

        #endregion
    }
}
