/*
 * Adds the plate passed as the command parameter to every Arrestor in the application controller's
 * current selection. CanExecute gates the command on the selection, and Execute repeats that check
 * before doing any work. The chosen plate is stored in the controller's
 * SelectedPlateFromRibbonMenu for the whole loop, passed to AddPlate for each arrestor, and reset
 * to null afterwards. Each arrestor's failure is caught and reported on its own, so later
 * arrestors are still processed.
 */
using System;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class AddPlateChildApplicationCommand : ApplicationCommandBase
    {
        #region Fields

        /// <summary>
        /// Texts are looked up by key in the "Piro" module for this command, and the second GetText
        /// argument is the fallback text.
        /// </summary>
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "AddPlateChildApplicationCommand");

        #endregion // Fields

        #region Constructor

        public AddPlateChildApplicationCommand(IApplicationController appCtrl) : base(appCtrl)
        {
        }

        #endregion // Constructor

        #region ApplicationCommandBase members

        /// <summary>
        /// Check if command can be executed
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        /// <returns>True if command can be executed</returns>
        public override bool CanExecute(object parameter)
        {
            // The command is enabled only when ContainsOnly reports the selection as consisting of
            // Arrestor items.
            if (_applicationController.SelectedItems.ContainsOnly(typeof(Arrestor)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Execute command logic
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                // A parameter that is not a Plate stores null here, and that null is then passed
                // to AddPlate for every arrestor.
                _applicationController.SelectedPlateFromRibbonMenu = parameter as Plate;

                // ToList builds the arrestor list before the loop starts, so a change to
                // SelectedItems during AddPlate does not disturb the iteration.
                var arrestors = (from item in _applicationController.SelectedItems 
                                 where item is Arrestor 
                                 select item as Arrestor).ToList();

                foreach (Arrestor a in arrestors)
                {
                    try
                    {
                        _applicationController.AddPlate(_applicationController.SelectedPlateFromRibbonMenu, a);
                    }
                    catch (AddPlateException ex)
                    {
                        // Only an AddPlateException with the exact message "addNotPossible"
                        // produces a dialog, showing the localized snap-in text; other
                        // AddPlateException messages are caught without any report.
                        if(ex.Message.Equals("addNotPossible"))
                        {
                            string msg = _moduleTexts.GetText("WrongArrestorSnapInPoint", "It is only possible to add a plate to a reference arrestor");
                            _applicationController.ShowErrorMessageDialog(msg, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                    }
                }
                // Clears the shared plate selection; the inner catches keep per-arrestor failures
                // from skipping this reset.
                _applicationController.SelectedPlateFromRibbonMenu = null;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        #endregion // ApplicationCommandBase members
    }
}
