/*
 * Drives drag-and-drop fluid transport on the workspace. When a left-button drag leaves the
 * pressed position, the controller enters fluid transport mode. From then on, mouse moves draw
 * transport lines from the valid sources and update the cursor and status bar, and the second
 * counted left-button release drops the sources onto the position under the mouse. In area
 * selection mode, the drop instead opens the plates context menu over the area-selected positions.
 * Attaching and detaching handlers acts as the state machine: Init attaches the move and
 * right-button handlers, a drag start attaches the left-button handlers and sets IsListening, and
 * each finish or cancel path detaches them again. A validation service resolved in Init decides
 * which sources suit a target, so Init must run before any mouse move.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Draviza.Piro.AppController;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.ViewModels.Renderer.RendererDomain;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using StatusEvents = Draviza.Piro.AppController.StatusEvents;


namespace Draviza.Piro.ViewModels.LogicExecutor
{
   public class FluidTransportLogicExecutor : WFELogicExecutorBase
   {
      /// <summary>
      /// Localized texts for this executor. Each status text is looked up here, with a token or an
      /// English sentence passed as the second argument.
      /// </summary>
      private static ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro",
                                                                          "FluidTransportLogicExecutor");
      /// <summary>
      /// This field is static, so one instance is shared by every executor of this type. Init
      /// assigns it and Dispose sets it to null.
      /// </summary>
      private static ITransportValidationService _transportValidationService;
      /// <summary>
      /// Counts left-button releases since the current drag started. It is reset to 0 when each
      /// drag starts and again after reaching 2.
      /// </summary>
      private int _mouseUpCount;
      /// <summary>
      /// Set by a right-button press. A drag started while it is set is cancelled instead of
      /// entering transport mode. Both that cancel and the close-mode notification clear it.
      /// </summary>
      private bool _wasContextMenuOpen;
      private bool _isDisposed;


      #region Constructor

      public FluidTransportLogicExecutor(ViewModels.WorkspaceFrameworkElement wfe)
         : base(wfe)
      {
         // This subscription keeps the executor reachable from the application controller until
         // Dispose removes it.
         _applicationController.NotifyStatusEvent += NotifyStatusEvent;
      }

      #endregion


      /// <summary>
      /// Ignores every notification except CloseFluidTransportMode. On that one it stops listening,
      /// detaches the left-button handlers, attaches the move handler again and clears the status
      /// bar.
      /// </summary>
      private void NotifyStatusEvent(object sender, NotifyStatusEventArgs e)
      {
         StatusEvents.StatusNotification emitedNotification = e.StatusNotification;
         if (emitedNotification != StatusEvents.StatusNotification.CloseFluidTransportMode)
         {
            return;
         }
         _wasContextMenuOpen = false;
         IsListening = false;
         DetachMouseLeftButtonDown();
         DetachMouseLeftButtonUp();
         AttachMouseMove();
         _applicationController.NotifyStatus(StatusEvents.StatusNotification.Cleared);
      }


      protected override void Dispose(bool calledExplicitely)
      {
         // The _isDisposed flag makes a second Dispose call do nothing, including the base call.
         if (!_isDisposed)
         {
            if (calledExplicitely)
            {
               // release managed ressources 
               _applicationController.NotifyStatusEvent -= NotifyStatusEvent;
               _transportValidationService = null;
            }
            // release native ressources
            base.Dispose(calledExplicitely);
            _isDisposed = true;
         }
      }


      #region LogicExecutorBase overrides

      /// <summary>
      /// The validation service resolved here is used by DoMouseMove,
      /// ShowStatusBarNotificationBasedOnSelectedPositions and AddSelectedContentToPosition.
      /// </summary>
      public override void Init()
      {
         AttachMouseMove();
         AttachMouseRightButtonDown();
         ApplicationContext context = ApplicationContext.Context();
         _transportValidationService = context.CompositionContainer.GetExportedValue<ITransportValidationService>();
      }

      protected override void MouseRightButtonDown(object sender, MouseButtonEventArgs e)
      {
         _wasContextMenuOpen = true;
      }

      #region MouseMove 

      /// <summary>
      /// Wraps DoMouseMove so that an exception is shown in a dialog instead of escaping the mouse
      /// event.
      /// </summary>
      protected override void MouseMove(object sender, MouseEventArgs e)
      {
         try
         {
            DoMouseMove(e);
         }
         catch (Exception ex)
         {
            _applicationController.ShowErrorMessageDialog(ex.Message, ex);
         }
      }


      /// <summary>
      /// Handles four cases in order. First, it does nothing while content, a plate or the
      /// baseplate is being moved, the move toggle is on, or the robot is not inactive. Second, it
      /// handles area selection mode. Third, it handles the start of a drag from a pressed Position
      /// or Content. Fourth, it handles the ongoing transport, which updates the cursor and redraws
      /// the lines.
      /// </summary>
      private void DoMouseMove(MouseEventArgs e)
      {
         if (_owner.IsInMoveContentState || _owner.IsInMovePlateState ||
             _applicationController.IsMoveObjectsToggleButtonChecked ||
             _owner.IsInMoveBaseplateMode || _applicationController.RobotState != RobotState.Inactive)
         {
            return;
         }
         // In area selection mode only the cursor and the status bar are updated, and only once
         // transport mode is already on. Nothing is rendered here.
         if (_owner.IsInAreaSelectionMode)
         {
            if (!_applicationController.IsInFluidTranportMode)
            {
               return;
            }
            // When IsInvalidPositionSelected returns true it has also set the No cursor, so the
            // guide message goes out with that cursor already shown.
            bool isInvalidPositionSelected = IsInvalidPositionSelected();
            if (isInvalidPositionSelected)
            {
               NotifyStatusMessage(FluidTransportAreaSelectionNotificationObject.Reason.UnableToCreateReactionWithSelectedPositions);
               return;
            }
            // The status is cleared and the Hand cursor set only when the cursor is not already
            // Hand, so repeated moves do not notify again.
            if (!isInvalidPositionSelected && Mouse.OverrideCursor != Cursors.Hand)
            {
               _applicationController.NotifyStatus(StatusEvents.StatusNotification.Cleared);
               Mouse.OverrideCursor = Cursors.Hand;
            }
            // The hit test uses MousePosition, which is corrected for the renderer's translation
            // and truncated to integers. The result may be null, and the status checks that follow
            // handle a non-Position target.
            ModelBase modelBaseObject = _applicationController.GetCurrentProject().Robot.BasePlate.
               FindObjectAtCoordinates<Position>(new Coordinates((int)MousePosition.X, (int)MousePosition.Y));
            List<ModelBase> validSourceItems =
               _transportValidationService.GetValidSourcesForTarget(modelBaseObject,
                                                                    _applicationController.SelectedItems).ToList();
            ShowStatusBarNotificationBasedOnSelectedPositions(modelBaseObject, validSourceItems);
            return;
         }
         Point mousePosition = e.GetPosition(_owner);
         // Entered after a press on a Position or Content. Once transport mode is already on,
         // control falls through to the rendering branch below.
         if ((_owner.MouseLeftButtonDownHittedObject is Position ||
              _owner.MouseLeftButtonDownHittedObject is Content))
         {
            if (!_applicationController.IsInFluidTranportMode && e.LeftButton == MouseButtonState.Pressed)
            {
               AttachMouseLeftButtonDown();
               AttachMouseLeftButtonUp();
               // Handlers are attached and listening starts on every move with the button held.
               // Transport mode itself begins only once the mouse has left the pressed position.
               IsListening = true;
               _mouseUpCount = 0;
               Position position = null;
               if (_owner.MouseLeftButtonDownHittedObject is Position)
               {
                  position = _owner.MouseLeftButtonDownHittedObject as Position;
               }
               else if (_owner.MouseLeftButtonDownHittedObject is Content)
               {
                  // A pressed Content is reduced to the position of its well, so both kinds of hit
                  // are compared as positions.
                  position = ((Content)_owner.MouseLeftButtonDownHittedObject).Well.Position;
               }
               if (!IsMouseOverPosition(position, mousePosition) && e.LeftButton == MouseButtonState.Pressed)
               {
                  // A preceding right-button press cancels this drag. Listening stops and the flag
                  // is cleared, so the next drag can start transport normally.
                  if (_wasContextMenuOpen)
                  {
                     _wasContextMenuOpen = false;
                     IsListening = false;
                     DetachMouseLeftButtonDown();
                     DetachMouseLeftButtonUp();
                     return;
                  }
                  _applicationController.IsInFluidTranportMode = true;
                  _mouseUpCount = 0;
                  Mouse.OverrideCursor = Cursors.Hand;
                  // If the pressed object's position is not among the selected items' positions,
                  // the pressed object is selected through ActionSelectItem before the selection
                  // is filtered.
                  if (!_applicationController.SelectedItemsToPositions.Contains(position))
                  {
                     _applicationController.ActionSelectItem(_owner.MouseLeftButtonDownHittedObject, false, this);
                  }
                  // Only Content, Positions whose Allocation is a Well, and PositionGroups can be
                  // transport sources. For example, a selection of one Content and one Position
                  // with no Allocation keeps just the Content.
                  List<ModelBase> validSourceItems = new List<ModelBase>();
                  foreach (ModelBase modelBase in _applicationController.SelectedItems)
                  {
                     if (modelBase is Content)
                     {
                        validSourceItems.Add(modelBase);
                     }
                     else if (modelBase is Position && ((Position)modelBase).Allocation != null &&
                              ((Position)modelBase).Allocation is Well)
                     {
                        Position p = modelBase as Position;
                        validSourceItems.Add(p);
                     }
                     else if (modelBase is PositionGroup)
                     {
                        validSourceItems.Add(modelBase);
                     }
                  }
                  // ToList copies the selection before it is cleared, so the original selection
                  // can be restored if no source survives the filter.
                  IEnumerable<ModelBase> selectedItems = _applicationController.SelectedItems.ToList();
                  _applicationController.ClearSelectedItems();
                  foreach (ModelBase modelBase in validSourceItems)
                  {
                     _applicationController.AddSelectedItem(modelBase);
                  }
                  // With no valid source the drag is undone completely. The drag renderers are
                  // removed, listening stops, the cursor returns to Arrow, transport mode is
                  // switched off and the original selection is restored.
                  if (validSourceItems.Count == 0)
                  {
                     _owner.RemoveAllDragDropTransportObjectRenderers();
                     _owner.SetFluidTransportModeToFalse = false;
                     _owner.MouseLeftButtonDownHittedObject = null;
                     IsListening = false;
                     DetachMouseLeftButtonDown();
                     DetachMouseLeftButtonUp();
                     Mouse.OverrideCursor = Cursors.Arrow;
                     _applicationController.IsInFluidTranportMode = false;
                     _applicationController.SetSelectedItems(selectedItems);
                  }
                  else
                  {
                     // Sources that are all StandardContent still start the transport. A
                     // status-bar text explains that single standard positions cannot form a
                     // reaction.
                     string message = GetErrorMessageForSelectedItems(validSourceItems);
                     if (!string.IsNullOrEmpty(message))
                     {
                        WriteTextToStatusbarNotificationObjectArgs notification =
                           new WriteTextToStatusbarNotificationObjectArgs(message, false);
                        _applicationController.NotifyStatus(StatusEvents.StatusNotification.WriteText, notification);
                     }
                  }
               }
               // Returns on every move that reaches this branch, including moves while the mouse
               // is still over the pressed position. The rendering below therefore starts only on
               // a later move.
               return;
            }
         }
         // During an ongoing transport, the target is the Position under the translated mouse
         // point, and the valid sources are recomputed for it on every move.
         if (_applicationController.IsInFluidTranportMode)
         {
            Project project = _applicationController.GetCurrentProject();
            ModelBase modelBaseObject = project.Robot.BasePlate.FindObjectAtCoordinates<Position>(
               new Coordinates((int)MousePosition.X, (int)MousePosition.Y));
            List<ModelBase> validSourceItems =
               _transportValidationService.GetValidSourcesForTarget(modelBaseObject,
                                                                    _applicationController.SelectedItems).ToList();
            // With no valid source, the cursor shows No over a position; otherwise it shows Hand.
            if (validSourceItems.Count < 1 && modelBaseObject != null && Mouse.OverrideCursor != Cursors.No)
            {
               Mouse.OverrideCursor = Cursors.No;
            }
            else if ((validSourceItems.Count > 0 || modelBaseObject == null) && Mouse.OverrideCursor != Cursors.Hand)
            {
               Mouse.OverrideCursor = Cursors.Hand;
            }
            ShowStatusBarNotificationBasedOnSelectedPositions(modelBaseObject, validSourceItems);
            // Away from any position, lines are drawn from every selected item. Over a position,
            // lines come only from the sources valid for it, and the target position is added to
            // the list handed to the renderer.
            if (modelBaseObject == null)
            {
               Renderer.SelectedItems = _applicationController.SelectedItems;
               CreateDragDropTransportObjectRenderers(_applicationController.SelectedItems.ToList());
            }
            else if (modelBaseObject is Position)
            {
               CreateDragDropTransportObjectRenderers(validSourceItems);
               var position = modelBaseObject as Position;
               validSourceItems.Add(position);
               this.Renderer.SelectedItems = validSourceItems;
            }
            Renderer.Render();
         }
      }


      /// <summary>
      /// Chooses one status-bar message from the valid sources and the target. The first matching
      /// case sends its message and returns; if none matches, the status is cleared.
      /// </summary>
      private void ShowStatusBarNotificationBasedOnSelectedPositions(ModelBase modelBase,
                                                  List<ModelBase> validSourceItems)
      {
         List<ModelBase> items = validSourceItems;
         bool containsFixedArea = false;
         // A non-empty area selection counts as a fixed area. This makes the reaction messages
         // appear even when the target is not a Position.
         if (_owner.IsInAreaSelectionMode)
         {
            AreaSelectionLogicExecutor areaSelectionLogicExecutor =
               _owner.GetLogicExecutorForType(typeof(AreaSelectionLogicExecutor)) as
               AreaSelectionLogicExecutor;
            if (areaSelectionLogicExecutor.SelectedItems.Count > 0)
            {
               containsFixedArea = true;
            }
         }
         // Because && binds tighter than ||, this reads: the items are only Samples, or only
         // Samples and SampleGroups but not only SampleGroups.
         if (items.ContainsOnly(typeof(Sample)) ||
             items.ContainsOnly(typeof(Sample), typeof(SampleGroup)) && !items.ContainsOnly(typeof(SampleGroup)))
         {
            // Again && binds before ||. The message shows when the target Position would become a
            // ReactionArea for these sources, or whenever a fixed area exists.
            if (modelBase is Position &&
                _transportValidationService.GetValidFunctionalAreaTypeForSources(validSourceItems,
                                                                                modelBase as Position) ==
                typeof(ReactionArea) || containsFixedArea)
            {
               NotifyStatusMessage("CreateReactionAndNewSampleGroupMessage");
            }
            else
            {
               _applicationController.NotifyStatus(StatusEvents.StatusNotification.Cleared);
            }
            return;
         }
         if (items.ContainsOnly(typeof(SampleGroup)))
         {
            if (modelBase is Position &&
                _transportValidationService.GetValidFunctionalAreaTypeForSources(validSourceItems,
                                                                                modelBase as Position) ==
                typeof(ReactionArea) || containsFixedArea)
            {
               NotifyStatusMessage("CreateReactionWithSelectedSampleGroup");
               return;
            }
            _applicationController.NotifyStatus(StatusEvents.StatusNotification.Cleared);
            return;
         }
         // This check and the next two apply only when no source is valid and the target's first
         // position group is a sticky ReactionDefinition that allows mix dispensation without
         // samples. Later groups are not examined. The three checks differ in what the overall
         // selection holds: a Sample or SampleGroup, only Positions, or a Diluent.
         if (items.Count < 1 && modelBase is Position &&
             (modelBase as Position).PositionGroups.Count > 0 && (modelBase as Position).PositionGroups[0] is ReactionDefinition &&
             ((modelBase as Position).PositionGroups[0] as ReactionDefinition).IsSticky &&
             ((modelBase as Position).PositionGroups[0] as ReactionDefinition).ShouldAllowMixDispensationWithoutSamples)
         {
            if (ListCompareTools.Contains(_applicationController.SelectedItems, typeof(Sample)) ||
                ListCompareTools.Contains(_applicationController.SelectedItems, typeof(SampleGroup)))
            {
               NotifyStatusMessage("UnableToAddSamplesToMixDispensationReaction");
               return;
            }
         }
         if (items.Count == 0 && _applicationController.SelectedItems.ContainsOnly(typeof(Position)) &&
             modelBase is Position && 
             (modelBase as Position).PositionGroups.Count > 0 && (modelBase as Position).PositionGroups[0] is ReactionDefinition &&
             ((modelBase as Position).PositionGroups[0] as ReactionDefinition).IsSticky &&
             ((modelBase as Position).PositionGroups[0] as ReactionDefinition).ShouldAllowMixDispensationWithoutSamples)
         {
            NotifyStatusMessage("UnableToAddSamplesToMixDispensationReaction");
            return;
         }
         if (items.Count == 0 && ListCompareTools.Contains(_applicationController.SelectedItems, typeof(Diluent))
             && modelBase is Position &&
             (modelBase as Position).PositionGroups.Count > 0 && (modelBase as Position).PositionGroups[0] is ReactionDefinition &&
             ((modelBase as Position).PositionGroups[0] as ReactionDefinition).IsSticky &&
             ((modelBase as Position).PositionGroups[0] as ReactionDefinition).ShouldAllowMixDispensationWithoutSamples)
         {
            NotifyStatusMessage("UnableToAddDiluentToMixDispensationReaction");
            return;
         }
         _applicationController.NotifyStatus(StatusEvents.StatusNotification.Cleared);
      }


      /// <summary>
      /// Returns the empty string when there is nothing to report, and the caller then skips the
      /// status text.
      /// </summary>
      private string GetErrorMessageForSelectedItems(List<ModelBase> selectedItems)
      {
         if (selectedItems.ContainsOnly(typeof(StandardContent)))
         {
            return ((ModuleTexts)_moduleTexts).GetText("CannotTransportSingleStandardContent",
                                        "Unable to create a reaction out of single standard positions. Please select the whole standard to create a valid reaction.");
         }
         return string.Empty;
      }


      /// <summary>
      /// Reports whether any area-selected Position already has a functional area or is one of the
      /// selected items' positions. Non-Position items, and positions without a functional area
      /// that are not selected, are skipped. A true result also sets the No cursor. Without an
      /// AreaSelectionLogicExecutor the result is false.
      /// </summary>
      private bool IsInvalidPositionSelected()
      {
         bool isInvalidPositionSelected = false;
         AreaSelectionLogicExecutor areaSelectionLogicExecutor =
            _owner.GetLogicExecutorForType(typeof(AreaSelectionLogicExecutor)) as AreaSelectionLogicExecutor;
         if (areaSelectionLogicExecutor == null)
         {
            return false;
         }
         foreach (ModelBase modelBaseObject in areaSelectionLogicExecutor.SelectedItems)
         {
            if (!(modelBaseObject is Position))
            {
               continue;
            }
            Position position = modelBaseObject as Position;
            if (position.FunctionalArea == null && !_applicationController.SelectedItemsToPositions.Contains(position))
            {
               continue;
            }
            if (Mouse.OverrideCursor != Cursors.No)
            {
               Mouse.OverrideCursor = Cursors.No;
            }
            isInvalidPositionSelected = true;
            break;
         }
         return isInvalidPositionSelected;
      }


      #endregion

      #region MouseLeftButtonDown and MouseLeftButtonUp

      /// <summary>
      /// Intentionally empty, because the drop happens on button release.
      /// </summary>
      protected override void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
      }


      /// <summary>
      /// Ends the transport, but only if the mode is on. In area selection mode it tears down the
      /// drag and opens the context menu over the area selection. Otherwise it drops the sources on
      /// the Position under the mouse, or on a Content's well position, and removes the drag lines
      /// when there is no such target. In both cases listening stops and the left-button handlers
      /// are detached.
      /// </summary>
      private void FinishFluidTransportCreation()
      {
         if (_applicationController.IsInFluidTranportMode)
         {
            Mouse.OverrideCursor = Cursors.Arrow;
            Position position = null;
            if (_owner.IsInAreaSelectionMode)
            {
               _owner.RemoveAllDragDropTransportObjectRenderers();
               _owner.SetFluidTransportModeToFalse = false;
               IsListening = false;
               DetachMouseLeftButtonDown();
               DetachMouseLeftButtonUp();
               Mouse.OverrideCursor = Cursors.Arrow;
               // This runs while IsInFluidTranportMode is still true; the mode is switched off
               // only afterwards.
               CreateReactionOnAreaSelectedPositions();
               _applicationController.IsInFluidTranportMode = false;
               _owner.SetFluidTransportModeToFalse = true;
               return;
            }
            // Transport mode is switched off before the drop, so the controller's add and create
            // actions run with the mode already off.
            _applicationController.IsInFluidTranportMode = false;
            _owner.SetFluidTransportModeToFalse = true;
            ModelBase possibleTarget =
               Renderer.GetModelBaseObjectAtPosition(Mouse.GetPosition(_owner));
            if (possibleTarget is Position)
            {
               position = possibleTarget as Position;
            }
            else if (possibleTarget is Content)
            {
               position = ((Content)possibleTarget).Well.Position;
            }
            if (position != null)
            {
               try
               {
                  // Errors from creating the reaction or adding items are shown in a dialog, and
                  // the handlers are detached below in every case.
                  AddSelectedContentToPosition(position);
               }
               catch (Exception ex)
               {
                  _applicationController.ShowErrorMessageDialog(ex.Message, ex);
               }
            }
            else
            {
               _owner.RemoveAllDragDropTransportObjectRenderers();
               _owner.SetFluidTransportModeToFalse = false;
            }
            IsListening = false;
            DetachMouseLeftButtonDown();
            DetachMouseLeftButtonUp();
         }
      }

      protected override void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         try
         {
            // Releases are ignored while the robot is active and while no drag has started
            // listening.
            if (_applicationController.RobotState != RobotState.Inactive || !IsListening)
            {
               return;
            }
            // The first release counted after the handlers were attached mid-drag only raises the
            // count to 1. The second release, such as a click on the target, finishes the
            // transport and resets the count to 0.
            _mouseUpCount++;
            if (_mouseUpCount >= 2)
            {
               _mouseUpCount = 0;
               _applicationController.NotifyStatus(StatusEvents.StatusNotification.Cleared);
               FinishFluidTransportCreation();
            }
         }
         catch (Exception ex)
         {
            _applicationController.ShowErrorMessageDialog(ex.Message, ex);
         }
      }


      /// <summary>
      /// If an area-selected position is invalid, it redraws the current selection and stops.
      /// Otherwise the first area-selected position becomes the last hit object, its renderer is
      /// looked up, and the plates context menu is rebuilt over all area-selected positions and
      /// opened.
      /// </summary>
      private void CreateReactionOnAreaSelectedPositions()
      {
         if (IsInvalidPositionSelected())
         {
            Renderer.SelectedItems = _applicationController.SelectedItems;
            Renderer.Render();
            return;
         }
         AreaSelectionLogicExecutor areaSelectionLogicExecutor =
            _owner.GetLogicExecutorForType(typeof(AreaSelectionLogicExecutor)) as AreaSelectionLogicExecutor;
         if (areaSelectionLogicExecutor == null)
         {
            return;
         }
         List<Position> modifiedModelBase = areaSelectionLogicExecutor.SelectedItems.ModelBaseToPositions().ToList();
         if (modifiedModelBase.Count < 1)
         {
            return;
         }
         _owner.LastHittedObject = modifiedModelBase[0];
         _owner.RenderTarget.LastHittedObjectRenderer =
            Renderer.GetObjectRenderer(modifiedModelBase[0]);
         _owner.PlatesViewModel.RecreateContextMenu(modifiedModelBase.AsReadOnly());
         _owner.PlatesViewModel.IsContextMenuOpen = true;
         // The IsContextMenuOpen change is announced explicitly through
         // RaisePropertyChangedExternal after the property is set.
         _owner.PlatesViewModel.RaisePropertyChangedExternal("IsContextMenuOpen");
      }


      /// <summary>
      /// Nothing is dropped when no selected item is valid for the target. If the sources call for
      /// a ReactionArea and the position has no functional area yet, a fixed reaction is created
      /// there. In every other case the sources are added to the position.
      /// </summary>
      private void AddSelectedContentToPosition(Position position)
      {
         _owner.RemoveAllDragDropTransportObjectRenderers();
         ReadOnlyCollection<ModelBase> validSourceItems =
            _transportValidationService.GetValidSourcesForTarget(position, _applicationController.SelectedItems);
         if (validSourceItems.Count > 0)
         {
            if (_transportValidationService.GetValidFunctionalAreaTypeForSources(validSourceItems, position) ==
                typeof(ReactionArea) && position.FunctionalArea == null)
            {
               _applicationController.CreateFixedReactionDirect(position, validSourceItems, false);
            }
            else
            {
               _applicationController.ActionAddItemsToTargetItem(validSourceItems, position);
            }
            // ErrorHappened is reset here, together with the transport flags, so a failure of this
            // drop does not carry over to the next one.
            if (_applicationController.ErrorHappened)
            {
               _applicationController.IsInFluidTranportMode = false;
               _owner.SetFluidTransportModeToFalse = false;
               _applicationController.ErrorHappened = false;
               DetachMouseMove();
               AttachMouseMove();
            }
            // The move handler is detached and attached again after every drop that had valid
            // sources.
            DetachMouseMove();
            AttachMouseMove();
         }
      }


      /// <summary>
      /// Returns true only when the object under the point resolves to the same position as the
      /// argument, comparing with == and mapping Content to its well's position. Anything other
      /// than a Position or Content gives false.
      /// </summary>
      private bool IsMouseOverPosition(Position position, Point mousePosition)
      {
         ModelBase ModelBase = Renderer.GetModelBaseObjectAtPosition(mousePosition);
         Position possibleTargetPosition = null;
         if (ModelBase is Position)
         {
            possibleTargetPosition = ModelBase as Position;
         }
         else if (ModelBase is Content)
         {
            possibleTargetPosition = ((Content)ModelBase).Well.Position;
         }
         else return false;

         if (possibleTargetPosition == position)
         {
            return true;
         }
         else return false;
      }
      #endregion

      #endregion

      #region Rendering Helpers

      /// <summary>
      /// Gives the mouse position in renderer coordinates by subtracting the renderer's
      /// translation. For example, a mouse at (150, 80) with a translation of (50, 20) gives (100,
      /// 60).
      /// </summary>
      public Point MousePosition
      {
         get
         {
            Point originalMousePosition = Mouse.GetPosition(_owner);
            Point relativeMousPositionOnTransform =
               new Point(originalMousePosition.X - Renderer.TranslateTransformation.X,
                         originalMousePosition.Y - Renderer.TranslateTransformation.Y);
            return relativeMousPositionOnTransform;
         }
      }


      /// <summary>
      /// Replaces all drag lines with one line per source position. A PositionGroup contributes
      /// every one of its positions, a Content contributes its well's position when it has a well,
      /// and a Position contributes itself. Each line is a new DragDropTransport whose renderer
      /// receives the current mouse point and the source position.
      /// </summary>
      private void CreateDragDropTransportObjectRenderers(List<ModelBase> validSourceItems)
      {
         _owner.RemoveAllDragDropTransportObjectRenderers();
         List<Position> validPositions = new List<Position>();
         foreach (ModelBase modelBase in validSourceItems)
         {
            if (modelBase is PositionGroup)
            {
               validPositions.AddRange(((PositionGroup)modelBase).Positions);
            }
            else if (modelBase is Content)
            {
               if (((Content)modelBase).Well != null)
               {
                  validPositions.Add(((Content)modelBase).Well.Position);
               }
            }
            else if (modelBase is Position)
            {
               validPositions.Add(modelBase as Position);
            }
         }
         foreach (Position position in validPositions)
         {
            DragDropTransport dragDropTransport = new DragDropTransport();
            IObjectRenderer renderer = Renderer.GetObjectRenderer(dragDropTransport);
            VisualDragDropTransportRenderer ddtRenderer = renderer as VisualDragDropTransportRenderer;
            ddtRenderer.MousePoint = MousePosition;
            ddtRenderer.SourcePosition = position;
         }
      }

      #endregion

      /// <summary>
      /// Sends a Reason code to the area-selection guide instead of a text.
      /// </summary>
      private void NotifyStatusMessage(FluidTransportAreaSelectionNotificationObject.Reason reason)
      {
         FluidTransportAreaSelectionNotificationObject notification = new FluidTransportAreaSelectionNotificationObject();
         notification.ReasonAbbr = reason;
         _applicationController.NotifyStatus(StatusEvents.StatusNotification.FluidTransportAreaSelectionGuide, notification);
      }


      /// <summary>
      /// The token is passed to GetText as both the key and the second argument.
      /// </summary>
      private void NotifyStatusMessage(string messageToken)
      {
         string message = ((ModuleTexts)_moduleTexts).GetText(messageToken, messageToken);
         WriteTextToStatusbarNotificationObjectArgs notification = new WriteTextToStatusbarNotificationObjectArgs(message, false);
         _applicationController.NotifyStatus(StatusEvents.StatusNotification.WriteText, notification);
      }
   }
}
