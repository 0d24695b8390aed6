/*
 * Removes the selected standard contents from one standard group, or from every group, as a single
 * undoable step. Execute first builds the list of target groups. For each group it keeps only the
 * selected StandardContent items that belong to that group. If the group has outgoing fluid
 * transports and every one of its contents would go, one is kept back and a warning is shown. Each
 * affected group adds one removal command to a CUndoableCommandCollection, which is executed once
 * through CUndoManager, so a single undo restores all groups.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using System.Collections.Generic;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard {
    public class StandardGroupRemoveStandardContentsSubLevelAppCmd : ApplicationCommandBase {
        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "StandardGroupRemoveStandardContentsSubLevelAppCmd");

        public StandardGroupRemoveStandardContentsSubLevelAppCmd(IApplicationController appCtrl) : base(appCtrl) {}


        /// <summary>For beautiful injection of the dependencies</summary>
        public StandardGroupRemoveStandardContentsSubLevelAppCmd() {}


        /// <summary>Removes standard contents from groups</summary>
        /// <param name="parameter">standardGroup, if null selected standard contents will be removed from all groups</param>
        public override void Execute(object parameter) {
            try {
                // Because of "as", a parameter that is not a StandardGroup is handled like null,
                // which targets every group.
                StandardGroup standardGroupPar = parameter as StandardGroup;
                List<StandardGroup> standardGroups = new List<StandardGroup>();
                // Make container for more Undos:
                CUndoableCommandCollection undoableCommands = new CUndoableCommandCollection();

                if (standardGroupPar != null) {
                    standardGroups.Add(standardGroupPar);
                }
                else {
                    StandardArea standardArea = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
                    // Without a StandardArea the list stays empty, so no group commands are built.
                    if (standardArea != null) {
                        standardGroups = standardArea.StandardGroups.ToList();
                    }
                }


                // Pick out the standard contents per group. Only those will be removed...
                // ...that belong that belong to the corresponding group!
                foreach (StandardGroup standardGroup in standardGroups) {
                    List<StandardContent> standardContentsToRemoveFromGroup = new List<StandardContent>();

                    foreach (var obj in _applicationController.SelectedItems) {
                        if (obj is StandardContent) {                          
                            IEnumerable<StandardGroup> groups = (obj as StandardContent).StandardGroups;
                            if (groups.Contains(standardGroup)) {
                                standardContentsToRemoveFromGroup.Add(obj as StandardContent);
                            }
                        }
                    }
                    // Remove standard content from group. By the way, here, it is also checked whether...
                    // ... a standard content is part of transport and also not the last standard content to ...
                    // ...build a sample group!
                    if (standardContentsToRemoveFromGroup.Count >= 1) {
                        // isLastContent stays true only when the group has outgoing transports and
                        // every item in its ContentList is marked for removal. Example: group {A,
                        // B} with a transport and selection {A, B} gives true; selection {A} gives
                        // false when B is reached.
                        bool isLastContent = true;
                        if (_applicationController.GetCurrentProject().FindFluidTransportsForPositionGroup(standardGroup,
                                FluidTransportDirection.Outgoing).Count > 0) {
                            foreach (StandardContent standardContent in standardGroup.ContentList) {
                                if (! standardContentsToRemoveFromGroup.Contains(standardContent)) {
                                    isLastContent = false;
                                    break;
                                }
                            }
                        }
                        else {
                            isLastContent = false;
                        }

                        if (isLastContent) {
                            // Keep at least one content in the group:
                            standardContentsToRemoveFromGroup.RemoveAt(0);

                            string warningMessage = _moduleTexts.GetText("StandardGroupUnableToRemoveAllContents_PartOfFluidTransport", "Some of the selected standard contents cannot be removed from the group because this would empty the standard group and the standard group is part of a fluid transport. Please delete the transport, first.");
                            _applicationController.ShowWarningMessageDialog(warningMessage, false);
                        }

                        // The command receives the list after any trimming above, so the kept
                        // content stays in the group.
                        StandardGroupRemoveStandardContentsUCmd standardGroupRemoveStandardContentsUCmd =
                            new StandardGroupRemoveStandardContentsUCmd(_applicationController, standardContentsToRemoveFromGroup, standardGroup);
                        undoableCommands.AddCommand(standardGroupRemoveStandardContentsUCmd);
                    }
                }
                // The collection runs even when no command was added to it.
                CUndoManager.GetInstance().Execute(undoableCommands);
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
