/*
 * Adds the selected items to a standard definition that arrives as the command parameter. Execute
 * copies the current selection into a command and runs it through the shared undo manager. An
 * ArgumentException from that step becomes a localized error dialog, and any other exception a
 * message box with its stack trace. CanExecute needs an unprotected project, a standard area with
 * at least one position group, and a selection of positions that all sit on fluid plates.
 */
using System;
using System.Linq;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    /// <summary>
    /// Adds the selected positions to an existing standard definition through the undo manager, so
    /// the step can be undone.
    /// </summary>
    public class StandardsAddToExistingStandardDefinitionAppCmd : ApplicationCommandBase
    {
        public StandardsAddToExistingStandardDefinitionAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override void Execute(object parameter)
        {
            // This call is outside the try block, so anything it throws is not caught by the
            // handlers below.
            CheckCanExecute(parameter);
            // A parameter that is not a StandardDefinition becomes null here and is passed on to
            // the command as null.
            StandardDefinition existingStandardDefinition = parameter as StandardDefinition;

            try
            {
                // ToList takes a copy of the selection as it is at this moment, and that copy goes
                // to the undo command.
                StandardsAddToExistingStandardDefinitionCmd cmd = new StandardsAddToExistingStandardDefinitionCmd(_applicationController, _applicationController.SelectedItems.ToList(), existingStandardDefinition);
                CUndoManager manager = CUndoManager.GetInstance();
                manager.Execute(cmd);
            }
            catch (ArgumentException aex)
            {
                // The exception message is used as the text key. The fixed sentence is only the
                // fallback when no text is found for that key.
                ModuleTextsCache moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");
                string message = moduleTexts.GetText(aex.Message, "Unable to add the selected standards to the existing Standard definition. Please only select Standards, which are not already within the target definition.");
                _applicationController.ShowErrorMessageDialog(message, null);
            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n" + e.StackTrace);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Enabled only for unprotected projects with a standard area that has position groups,
            // when every selected item is a position on a fluid plate.
            bool canHandle = _applicationController.GetCurrentProject().IsPasswordProtected == false;

            // A missing standard area, an empty or null group list, or a protected project all end
            // in false, as the returns at the end show.
            var standardFunctionalArea = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            if (standardFunctionalArea != null)
            {
                if ((standardFunctionalArea.PositionGroups != null) && (standardFunctionalArea.PositionGroups.Count > 0))
                {
                    if (canHandle == true)
                    {
                        // ContainsOnly does the type test first. The loop then checks the plate of
                        // each Position, and the is check passes over any item that is not one.
                        if (ListCompareTools.ContainsOnly(_applicationController.SelectedItems, typeof(Position)) == true)
                        {
                            foreach (var item in _applicationController.SelectedItems)
                            {
                                if (item is Position)
                                {
                                    Position pos = item as Position;
                                    // A single position on a non-fluid plate disables the command
                                    // for the whole selection.
                                    if (!(pos.Plate is FluidPlate))
                                    {
                                        return false;
                                    }
                                }
                            }

                            return true;
                        }
                        
                    }
                    return false;
                }
               
            }
            return false;
            
        }
    }
}
