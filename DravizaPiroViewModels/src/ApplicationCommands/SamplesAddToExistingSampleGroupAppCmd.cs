/*
 * Adds the selected samples, positions or position groups to an existing sample group given as the
 * parameter. CanExecute allows this only when the project is not password protected and the sample
 * area has at least one position group. The selection must hold only those three types, with no
 * position off a FluidPlate. Execute then runs a SampleGroupAddSamplesCommand through the undo
 * manager and turns an ArgumentException into a localized warning.
 */
using System;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class SamplesAddToExistingSampleGroupAppCmd : ApplicationCommandBase
    {
        public SamplesAddToExistingSampleGroupAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        { }

        public override void Execute(object parameter)
        {
            // ckecks
            if (parameter == null)
                return;

            CheckCanExecute(parameter);  // is performed manually again in case command is executed via keyboard-shortcut

            // prepare undo-command
            SampleGroup g = parameter as SampleGroup;
            try
            {
                // ToList copies the selection, so the command keeps the items selected at this
                // moment even if the selection changes later.
                SampleGroupAddSamplesCommand command = new SampleGroupAddSamplesCommand(_applicationController,
                    _applicationController.SelectedItems.ToList(), g);

                // execute in undo-manager
                CUndoManager undoManager = CUndoManager.GetInstance();
                undoManager.Execute(command);
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException is handled as a user-facing case. Its message and a fixed
                // English sentence go to the Piro/ApplicationController text cache, and the result
                // is shown as a warning, not as an error dialog.
                var modText = new ModuleTextsCache("Piro", "ApplicationController");
                var msg = modText.GetText(ex.Message, "Unable to add the selected samples to the existing sample group. Please only select samples, which are not already within the target group.");
                _applicationController.ShowWarningMessageDialog(msg, false);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                if (_applicationController.GetCurrentProject() != null && _applicationController.GetCurrentProject().IsPasswordProtected)
                    return false;

                SampleArea area = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
                if ((area != null) && (area.PositionGroups != null) && (area.PositionGroups.Count > 0) && ListCompareTools.ContainsOnly(_applicationController.SelectedItems,
                        typeof(Sample), typeof(PositionGroup), typeof(Position)))
                {
                    // Addition of Position or PositionGroup is only allowed, if the position is on a FluidPlate. No TipPlate-Position allowed!
                    foreach (var item in _applicationController.SelectedItems)
                    {
                        // The is test binds before == false, so any Position whose plate is not a
                        // FluidPlate (for example a TipPlate) blocks the whole command; samples
                        // and groups are not checked here.
                        if (item is Position && (item as Position).Plate is FluidPlate == false)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }

            return false;
        }
    }
}
