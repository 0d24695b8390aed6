/*
 * Turns clicks on the workspace into plate placement or selection calls on the application
 * controller, using the hit object the owner recorded on mouse down. Left button up is the main
 * path. It does nothing while any move, area-selection, fluid-transport or listening state is
 * active. With a ribbon plate chosen, it places that plate on the clicked arrestor, or on the
 * parent arrestor of a clicked fluid plate. Otherwise it selects the clicked item, a shift range
 * of positions, or a position group under a functional area. Right button down sends an unselected
 * item through the same path before opening the context menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;

namespace Draviza.Piro.ViewModels.LogicExecutor {
    public class SingleSelectionLogicExecutor : WFELogicExecutorBase {
        public SingleSelectionLogicExecutor(WorkspaceFrameworkElement wfe)
            : base(wfe) {
        }

        public override void Init() {
            AttachMouseLeftButtonDown();
            AttachMouseLeftButtonUp();
            AttachMouseRightButtonDown();
        }

        protected override void MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // A double click on the base plate runs the owner's reset command and then a
            // SelectAndDeselectItemCommand on the current project.
            if (e.ClickCount == 2 && _owner.MouseLeftButtonDownHittedObject is BasePlate) {
                _owner.ResetCommand.Execute(null);

                SelectAndDeselectItemCommand cmd = new SelectAndDeselectItemCommand(_applicationController,
                    _applicationController.GetCurrentProject(), false, this);
                cmd.Execute();
            }
        }

        protected override void MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            try {
                // Exceptions from the click logic are shown in an error dialog instead of
                // propagating out of the WPF event.
                DoMouseLeftButtonUp(e);
            }
            catch (Exception ex) {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <see cref="IWFELogicExecutor"/>
        private void DoMouseLeftButtonUp(MouseButtonEventArgs e) {
            if (_owner.IsInMoveContentState || _owner.IsInMovePlateState ||
                _applicationController.IsMoveObjectsToggleButtonChecked ||
                IsListening || _applicationController.IsInFluidTranportMode || _owner.IsInAreaSelectionMode ||
                _owner.IsInMoveBaseplateMode) {
                // Returning here also leaves LastHittedObject unchanged.
                return;
            }
            ModelBase hittedObject = _owner.MouseLeftButtonDownHittedObject;
            // In plate placement mode only arrestors and fluid plates react; any other hit does
            // nothing, and the return at the end skips the LastHittedObject update.
            if (_applicationController.IsRibbonPlateSelected) {
                if (hittedObject is Arrestor) {
                    _applicationController.AddPlate(_applicationController.SelectedPlateFromRibbonMenu,
                        hittedObject as Arrestor);
                    // After the plate is added, the arrestor's renderer is deselected and redrawn
                    // so the highlight does not stay on it.
                    IObjectRenderer renderer = Renderer.GetObjectRenderer(hittedObject);
                    if (renderer.IsSelected) {
                        renderer.IsSelected = false;
                        renderer.Render();
                    }
                    UpdateShowPlateIdPropertyForPlateOnArrestor(hittedObject as Arrestor);
                }
                else if (hittedObject is FluidPlate) {
                    // Clicking an existing fluid plate places the new plate on that plate's parent
                    // arrestor.
                    Arrestor arrestor = (hittedObject as FluidPlate).ParentArrestor;
                    _applicationController.AddPlate(_applicationController.SelectedPlateFromRibbonMenu, arrestor);
                    UpdateShowPlateIdPropertyForPlateOnArrestor(arrestor);
                }
                return;
            }
            else {
                // A click on nothing or on the base plate selects nothing but still records
                // LastHittedObject below.
                if (_owner.MouseLeftButtonDownHittedObject != null &&
                    !(_owner.MouseLeftButtonDownHittedObject is BasePlate)) {
                    // A position holding a Well with content is swapped for that content as the
                    // selection target; the later checks still test the original hit.
                    if (_owner.MouseLeftButtonDownHittedObject is Position) {
                        if ((_owner.MouseLeftButtonDownHittedObject as Position).Allocation is Well &&
                            ((_owner.MouseLeftButtonDownHittedObject as Position).Allocation as Well).Content !=
                            null) {
                            hittedObject =
                                ((_owner.MouseLeftButtonDownHittedObject as Position).Allocation as Well).Content;
                        }
                    }
                    // A shift range needs both the anchor and the current click to be positions;
                    // the range end may be well content. The anchor is not moved here, so repeated
                    // shift-clicks all extend from the same anchor.
                    if (_applicationController.IsShiftPressed && _owner.LastHittedObjectForShiftSelect is Position &&
                        _owner.MouseLeftButtonDownHittedObject is Position) {
                        RemoveNonMultiSelectableItems();
                        _applicationController.ActionSelectPositionRange(_owner.LastHittedObjectForShiftSelect, hittedObject,
                            false, this);
                    }
                    else {
                        // Without Ctrl+Alt a functional area is not selected itself; the renderer
                        // at the click point is used, and nothing is selected unless it is a
                        // position renderer. With Ctrl+Alt the area falls through to plain item
                        // selection.
                        if (_owner.MouseLeftButtonDownHittedObject is FunctionalArea && !_applicationController.IsCtrlAltPressed) {
                            /* when we select the area, we select the last thing inside, which is position, but maybe that position is part of some group
                             */
                            IObjectRenderer areaRenderer = Renderer.GetObjectRendererAtPosition(e.GetPosition(_owner));
                            if (areaRenderer is VisualPositionRenderer) {
                                Position position = areaRenderer.WrappedObject as Position;
                                SelectPositionGroupOrPositionIfNoGroup(position);
                            }
                        }
                        else {
                            // Tip plates cannot be selected while pipetting is in progress; this
                            // return also skips the anchor and LastHittedObject updates.
                            if (hittedObject is TipPlate && _applicationController.RobotState == RobotState.PipettingInProgress)
                                return;
                            RemoveNonMultiSelectableItems();
                            _applicationController.ActionSelectItem(hittedObject, _applicationController.IsCtrlPressed,
                                this);
                        }
                        // Every non-shift click becomes the anchor for the next shift range.
                        _owner.LastHittedObjectForShiftSelect = _owner.MouseLeftButtonDownHittedObject;
                    }
                }
            }
            _owner.LastHittedObject = _owner.MouseLeftButtonDownHittedObject;
        }

        private void UpdateShowPlateIdPropertyForPlateOnArrestor(Arrestor arrestor) {
            // The plate is looked up after AddPlate so its renderer shows the plate id according
            // to the current Show Plate Id toggle; a renderer of another type is skipped.
            Plate plateOnArrestor = _applicationController.GetCurrentProject().Robot.BasePlate.GetPlateOnArrestor(arrestor);
            VisualPlateRenderer plateRenderer = Renderer.GetObjectRenderer(plateOnArrestor) as VisualPlateRenderer;
            if (plateRenderer != null) {
                plateRenderer.ShouldShowPlateId = _applicationController.IsShowPlateIdChecked;
                plateRenderer.Render();
            }
        }

        /// <summary>
        /// Removes all non multiselectable selected items (FluidTransportsList).
        /// </summary>
        private void RemoveNonMultiSelectableItems() {
            // Runs only for a one-item selection that the type check finds to hold a
            // FluidTransportsList; the selection is rebuilt from the remaining items.
            if (_applicationController.SelectedItems.Count == 1 && 
                ListCompareTools.Contains(_applicationController.SelectedItems, typeof (FluidTransportsList))) {
                List<ModelBase> selectedItems = _applicationController.SelectedItems.ToList();
                ListHelper.RemoveTypeFromList(selectedItems, typeof(FluidTransportsList));
                _applicationController.ClearSelectedItems();
                _applicationController.SetSelectedItems(selectedItems);
            }
        }

        protected override void MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // The hit is taken fresh from the renderer at the click point rather than from the
            // recorded left-click hit.
            ModelBase hittedObject = Renderer.GetModelBaseObjectAtPosition(e.GetPosition(_owner));
            // An item not yet selected, directly or through its positions, is treated as a left
            // click, so the context menu acts on it; in plate placement mode it is only recorded.
            if (!_applicationController.SelectedItems.Contains(hittedObject) &&
                !_applicationController.SelectedItemsToPositions.Contains(hittedObject)) {
                _owner.LastHittedObject = hittedObject;
                _owner.MouseLeftButtonDownHittedObject = hittedObject;
                if (!_applicationController.IsRibbonPlateSelected) {
                    DoMouseLeftButtonUp(e);
                }
            }
            // The context menu opens on every right click, whether or not the selection changed.
            _owner.PlatesViewModel.IsContextMenuOpen = true;
        }

        /// <summary>if there are no position groups, we select position, if there are, we select next group in the alphabetical order
        /// or first if last selected was last group</summary>
        private void SelectPositionGroupOrPositionIfNoGroup(Position position) {
            ReadOnlyCollection<PositionGroup> groups = position.PositionGroups;
            // Groups cycle in collection order. Example with groups [A, B, C]: a selection whose
            // first item is B gives index 1, then 2, so C is selected; with C it becomes 3, equal
            // to Count, and wraps to 0, so A is selected.
            if (groups.Count > 0) {
                int groupIndex = -1;
                // Only the first selected item is compared, so a selection that starts with a
                // group not belonging to this position restarts at groups[0].
                if (ListCompareTools.Contains(_applicationController.SelectedItems, typeof(PositionGroup))
                    && groups.Contains(_applicationController.SelectedItems[0])) {
                    groupIndex = groups.IndexOf(_applicationController.SelectedItems[0] as PositionGroup);
                    groupIndex++;
                    if (groups.Count == groupIndex) {
                        groupIndex = 0;
                    }
                    RemoveNonMultiSelectableItems();
                    _applicationController.ActionSelectItem(groups[groupIndex], _applicationController.IsCtrlPressed, this);
                }
                else {
                    RemoveNonMultiSelectableItems();
                    _applicationController.ActionSelectItem(groups[0], _applicationController.IsCtrlPressed, this);
                }
            }
            else {
                RemoveNonMultiSelectableItems();
                _applicationController.ActionSelectItem(position, _applicationController.IsCtrlPressed, this);
            }
        }
    }
}
