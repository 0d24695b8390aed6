using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Common.Texts;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.Renderer.RendererDomain;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;

namespace Draviza.Piro.ViewModels.LogicExecutor
{
	/// <summary>
	/// This class is an extended <ientity>LogicExecutor</ientity> for Piro's content move functionality. Content can be moved from one position
	/// to another. The LogicExecutor's mode is activated when left mouse button is held and then dragged over the target positions.
	/// Then if left mouse button is released the content is moved.
	/// </summary>
	public class ContentMoveLogicExecutor : WFELogicExecutorBase
	{
		#region Private Fields

		private Position _hoveredPosition;
		private Position _lastTargetPosition;

		/// <summary>
		/// Counts finished end animations; the move command runs only when it matches the number of
		/// moving renderers.
		/// </summary>
		private int _endTranslationInvokeCount;

		/// <summary>
		/// Number of renderers whose end animation was started; taken before the list is cleared.
		/// </summary>
		private int _endTranslationRendererCount;

		private bool _beginTranslationRunning = false;

		/// <summary>
		/// list of the moved cells
		/// </summary>
		private List<VisualMovableContentRenderer> _movableContentRenderers = new List<VisualMovableContentRenderer>();

		private List<ModelBase> _selectedItems = new List<ModelBase>();

		/// <summary>
		/// Fluid transport flags of the source positions, restored when the move ends because the
		/// position renderers may lose them while dimmed.
		/// </summary>
		private Dictionary<Position, bool> _positionHasFluidTransport = new Dictionary<Position, bool>();

		/// <summary>
		/// collection of highlighted position renderers
		/// </summary>
		private List<VisualPositionRenderer> _highlightedShapePositionRenderers = new List<VisualPositionRenderer>();

		private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ContentMoveLogicExecutor");

		private Boolean _isDisposed = false;

		#endregion Private Fields

		#region Constructors

		public ContentMoveLogicExecutor(WorkspaceFrameworkElement wfe)
			: base(wfe)
		{
		}

		#endregion

		#region ILogicExecutor Members

		/// <summary>
		/// <ibmethod>LogicExecutorBase.Init</ibmethod>
		/// Initialize your logic executor by attaching required event handlers.
		/// </summary>
		public override void Init()
		{
			AttachMouseLeftButtonDown();
			AttachMouseLeftButtonUp();
		}

		/// <summary>
		/// <ibmethod>LogicExecutorBase.Dispose</ibmethod>
		/// This method disposes all used resources by releasing all event handlers & references.
		/// </summary>
		protected override void Dispose(Boolean calledExplicitely)
		{
			// Guards against disposing renderers twice; the base is disposed even when called from
			// the finalizer path.
			if (!_isDisposed)
			{
				if (calledExplicitely)
				{
					if (this._movableContentRenderers != null)
					{
						foreach (VisualMovableContentRenderer renderer in this._movableContentRenderers)
						{
							renderer.DisposeRenderer();
						}
						this._movableContentRenderers.Clear();
					}

					this._hoveredPosition = null;

					if (this._selectedItems != null)
					{
						this._selectedItems.Clear();
					}

					if (this._positionHasFluidTransport != null)
					{
						this._positionHasFluidTransport.Clear();
					}

					if (this._highlightedShapePositionRenderers != null)
					{
						foreach (VisualPositionRenderer renderer in this._highlightedShapePositionRenderers)
						{
							renderer.DisposeRenderer();
						}
						this._highlightedShapePositionRenderers.Clear();
					}

					this._lastTargetPosition = null;
				}

				base.Dispose(calledExplicitely);
				_isDisposed = true;
			}
		}

		/// <summary>
		/// <ibmethod>LogicExecutorBase.StatusEventOccured</ibmethod>
		/// This method is invoked when NotifyEvent occurs.
		/// </summary>
		protected override void StatusEventOccured(object sender, NotifyStatusEventArgs e)
		{
			base.StatusEventOccured(sender, e);

			switch (e.StatusNotification)
			{
				case StatusNotification.General:
					// A General notification marks a refusal and shows the No cursor; Reset shows
					// the move cursor again.
					_owner.ChangeMouseCursor(Cursors.No);
					break;

				case StatusNotification.Reset:
					_owner.ChangeMouseCursor(Cursors.ScrollAll);
					break;
			}
		}

		#endregion

		#region WFELogicExecutorBase Members

		protected override void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// no left click is allowed while content move is in progress
				if (_owner.IsInMoveContentState ||										// already content move mode is active
					!_applicationController.IsMoveObjectsToggleButtonChecked ||			// move objects is inactive
					IsListening ||														// this logic executor is listening
					_beginTranslationRunning)
				{
					return;
				}

				IObjectRenderer objRenderer = this.Renderer.GetObjectRendererAtPosition(e.GetPosition(_owner));
				ModelBase clickedObject = this.Renderer.GetModelBaseObjectAtPosition(e.GetPosition(_owner));

				// Only wells and content areas can start a move; clicks on tip carriers, other
				// allocations or non-content functional areas are ignored.
				if ((!(objRenderer is VisualPositionRenderer)) ||																	// no position renderer at clicked position
					(clickedObject is Position && !((clickedObject as Position).Allocation is Well)) ||		// a position is clicked and allocation is no well
					(clickedObject is FunctionalArea && !(clickedObject is ContentArea)))								// a functional area that is no content area is clicked
				{
					return;
				}

				_owner.PlatesViewModel.ResetToolTip();

				_highlightedShapePositionRenderers.Clear();

				// isolated position or content area (sample area)
				if (clickedObject is Position)
				{
					this.HandleMoveContent(objRenderer, clickedObject);
				}

				// reaction area or sample area
				else if (clickedObject is FunctionalArea)
				{
					this.HandleMoveFunctionalArea(objRenderer, clickedObject);
				}
			}
			catch (Exception exc)
			{
				_applicationController.ShowErrorMessageDialog(exc.Message, exc);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// This method inits & starts the content move mode.
		/// It creates visual renderers for the involved cells and positions in order to show a "move on" all over the canvas.
		/// </summary>
		/// <param name="objectRenderer">rendere of content area that has been clicked</param>
		/// <param name="clickedBaseObject">content area of area that has been clicked</param>
		private void HandleMoveFunctionalArea(IObjectRenderer objectRenderer, ModelBase clickedBaseObject)
		{
			FunctionalArea functionalArea = clickedBaseObject as FunctionalArea;

			// A clicked area that is not yet selected is selected first, so its positions are the
			// selection that gets restored later.
			if (!_applicationController.SelectedItems.Contains(functionalArea))
			{
				_applicationController.ActionSelectItem(functionalArea, false, this);
			}

			// check if its autoarrange area
			if (clickedBaseObject is ReactionArea && ((ReactionArea)clickedBaseObject).IsAutoArrange)
			{
				ShowAutoArrangeAreaSelectedErrorMessage();

				return;
			}
			else if (clickedBaseObject.GetType() == typeof(SampleArea))
			{
				NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.UnableToMoveSamples);
				return;

			}

			this._selectedItems.Clear();
			this._selectedItems.Add(functionalArea);

			// create a visual renderer for the movable area
			this._owner.IsInMoveContentState = true;
			this.StartListening();

			// set the opacity of all actually selected renderers to 0.3 in order to indicate the move of it
			this.SetOriginalSelectedPositionsOpacity(0.3);

			this.CreateVisualMovableContentRenderers(functionalArea.Positions.ToList());
		}

		private void ShowAutoArrangeAreaSelectedErrorMessage()
		{
			var moveAutoArrangeAreaNotAllowed = _moduleTexts.GetText("UnableToMoveAutoarrangeReactionArea", "Unable to move an autoarrange reaction area. You can disable the autoarrange option within the Options tab for the reactions.");

			_applicationController.ShowInfoMessageDialog(moveAutoArrangeAreaNotAllowed);
		}

		/// <summary>
		/// This method inits & starts the content move mode.
		/// It creates visual renderers for the involved cells and positions in order to show a "move on" all over the canvas.
		/// </summary>
		/// <param name="objectRenderer">rendere of content area that has been clicked</param>
		/// <param name="clickedBaseObject">content area of area that has been clicked</param>
		private void HandleMoveContent(IObjectRenderer objectRenderer, ModelBase clickedBaseObject)
		{
			// A position with no functional area has nothing to move; listening is stopped so the
			// next click starts afresh.
			if ((clickedBaseObject as Position).FunctionalArea == null)
			{
				NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.PositionHasNoFunctionalArea);
				_owner.IsInMoveContentState = false;
				this.StopListening();

				return;
			}

			// moving content of a sample area is not allowed
			if (((clickedBaseObject as Position).FunctionalArea).GetType() == typeof(SampleArea))
			{
				NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.UnableToMoveSamples);
				_owner.IsInMoveContentState = false;
				this.StopListening();

				return;
			}


			_hoveredPosition = clickedBaseObject as Position;
			_lastTargetPosition = _hoveredPosition;

			// Clicking an unselected position replaces the current selection with its single
			// content; clicking an already selected one moves the whole selection.
			if (!(objectRenderer.IsSelected))
			{
				// check if hovered position belongs to a reaction content
				// if yes then check if autoarrange is turned on
				// if true then return - no movement should be performed possible
				if (_hoveredPosition.FunctionalArea is ReactionArea &&
					((_hoveredPosition.Allocation as Well).Content != null) &&
					((_hoveredPosition.Allocation as Well).Content as ReactionContent).Definition != null &&
					!((_hoveredPosition.Allocation as Well).Content as ReactionContent).Definition.IsSticky &&
					((_hoveredPosition.FunctionalArea as ReactionArea).IsAutoArrange))
				{
					return;
				}

				// unselected the actualy selected renderers
				foreach (ModelBase modelBase in this.Renderer.SelectedItems)
				{
					IObjectRenderer selectionRenderer = this.Renderer.GetObjectRenderer(modelBase);

					if (selectionRenderer != null)
					{
						// unselect object renderer
						selectionRenderer.Opacity = 1;
						if (selectionRenderer is VisualPositionRenderer) (selectionRenderer as VisualPositionRenderer).SetPositionHasNoFunctionalArea = false;
					}

				}

				// select the content wrapped by the new clicked shape
				if ((_hoveredPosition.Allocation as Well).Content != null)
				{
					_applicationController.ActionSelectItem((_hoveredPosition.Allocation as Well).Content, false, this);
				}

				this.Renderer.SelectedItems = ListHelper.GetList(clickedBaseObject);

				this._selectedItems.Clear();
				this._selectedItems.Add((_hoveredPosition.Allocation as Well).Content);
			}
			else
			{
				// The selection is copied so removing auto-arranged items below does not change
				// the controller's list.
				this._selectedItems = _applicationController.SelectedItems.ToList();

				// check if the selected positions all belong to the same FA or Plate or PositionGroup
				bool allOk = CheckFunctionalAreaAndPlateOfSelectedPositions();
				if (!allOk)
				{
					return;
				}
			}

			// collect all positions of content selection
			List<Position> positions = new List<Position>();

			foreach (ModelBase modelBase in this._selectedItems)
			{
				if (modelBase is Content)
				{
					// A content maps to the position of the well that holds it.
					positions.Add(((modelBase as Content).Well as Allocation).Position);
				}
				else if (modelBase is PositionGroup)
				{
					positions.AddRange((modelBase as PositionGroup).Positions);
				}
			}

			// create a visual renderer for the movable area
			this.CreateVisualMovableContentRenderers(positions);
			// The selected flag is cleared so the moved positions do not keep the selection
			// highlight while dragging.
			this.UpdateIsSelectedFlagForSelectedItems(false);

			// set the opacity of all actually selected renderers to 0.3 in order to indicate the move of it
			this.SetOriginalSelectedPositionsOpacity(0.3);
			// Render applies the opacity changes made above in one pass.
			this.Renderer.Render();
		}

		private void UpdateIsSelectedFlagForSelectedItems(bool p)
		{
			// Functional area selections keep their flag cleared when the move ends.
			if (p && ListCompareTools.Contains(_selectedItems, typeof(FunctionalArea))) return;

			foreach (Position position in ModelBaseToPositionHelper.ModelBaseToPositions(_selectedItems))
			{
				if (this.Renderer.RendererExists(position))
				{
					IObjectRenderer renderer = this.Renderer.GetObjectRenderer(position);

					if (renderer != null)
					{
						renderer.IsSelected = p;
					}
				}
			}
		}

		/// <summary>
		/// This method initializes an move cycle for a visual moveable content renderer.
		/// </summary>
		/// <param name="positions">positions of which renderers are created</param>
		private void CreateVisualMovableContentRenderers(List<Position> positions)
		{
			this.AttachMouseMove();
			this.StartListening();

			this._owner.IsInMoveContentState = true;
			this._movableContentRenderers.Clear();

			Point mousePosition = Mouse.GetPosition(_owner);

			_positionHasFluidTransport.Clear();

			int i = 0;

			foreach (Position p in positions)
			{
				VisualPositionRenderer renderer = this.Renderer.GetObjectRenderer(p) as VisualPositionRenderer;

				Boolean hasDispensor = renderer.HasFluidTransport;

				_positionHasFluidTransport.Add(p, hasDispensor);

				// Only the first five positions (i = 0..4) get an animated renderer; larger
				// selections still record their fluid transport flag, so restoring the flags
				// covers every position.
				if (i <= 4)
				{
					// get positition
					double x = p.GlobalCoordinates.X + this.Renderer.TranslateTransformation.X;
					double y = p.GlobalCoordinates.Y + this.Renderer.TranslateTransformation.Y;

					// vector
					double dx = mousePosition.X + this.Renderer.TranslateTransformation.X - x;
					double dy = mousePosition.Y + this.Renderer.TranslateTransformation.Y - y;

					// transparentcy influence
					double prog = ((0.8 / (i + 1)));

					// pressed vector
					Point vector = new Point(dx + 8000 + i * 2000, dy + 8000 + i * 2000);

					MovableContent movableContent = new MovableContent((p.Allocation as Well).Content);

					VisualMovableContentRenderer movableContentRenderer = this.Renderer.GetObjectRenderer(movableContent) as VisualMovableContentRenderer;
					movableContentRenderer.IsSelected = true;
					movableContentRenderer.HasFluidTransport = hasDispensor;

					this.Renderer.Render();

					// Set before BeginTranslation; mouse down and mouse up treat a true value as
					// an animation still running and refuse or abort the move.
					_beginTranslationRunning = true;

					this._movableContentRenderers.Add(movableContentRenderer);
					movableContentRenderer.Opacity = prog;

					// The handler unsubscribes itself in BeginTranslationCompleted so a renderer
					// that is later ended does not reset the flag again.
					movableContentRenderer.TranslationCompleted += BeginTranslationCompleted;

					movableContentRenderer.BeginTranslation(this._owner, vector);
				}

				i++;
			}
		}

		private void BeginTranslationCompleted(object sender, VisualTranslationEventArgs e)
		{
			e.Renderer.TranslationCompleted -= BeginTranslationCompleted;

			_beginTranslationRunning = false;
		}

		/// <summary>
		/// This method sets the opacity of the visual position renderers for the already selected positions to the given value.
		/// </summary>
		private void SetOriginalSelectedPositionsOpacity(Double p)
		{
			foreach (ModelBase modelBase in _selectedItems)
			{
				if (modelBase is Content)
				{
					this.SetOriginalSelectedPositionOpacity(((modelBase as Content).Well as Allocation).Position, p);
				}
				else if (modelBase is FunctionalArea)
				{
					foreach (Position pos in (modelBase as FunctionalArea).Positions)
					{
						this.SetOriginalSelectedPositionOpacity(pos, p);
					}
				}
				else if (modelBase is PositionGroup)
				{
					foreach (Position position in (modelBase as PositionGroup).Positions)
					{
						this.SetOriginalSelectedPositionOpacity(position, p);
					}
				}
			}
		}

		private void SetOriginalSelectedPositionOpacity(Position pos, Double p)
		{
			if (this.Renderer.RendererExists(pos))
			{
				VisualPositionRenderer renderer = this.Renderer.GetObjectRenderer(pos) as VisualPositionRenderer;

				if (renderer != null)
				{
					renderer.Opacity = p;
				}
			}
		}

		/// <summary>
		/// This method checks if the selected positions does both belong to the same functional area and plate.
		/// </summary>
		/// <returns>true if all positions are on the same plate and functional area otherwise it returns false</returns>
		private Boolean CheckFunctionalAreaAndPlateOfSelectedPositions()
		{
			// collect all items with auto arrange set
			List<ModelBase> modelBaseWithAutoArrangeSet = new List<ModelBase>();

			// Any selected type other than content, functional area or position group blocks the
			// whole move.
			if (!(ListCompareTools.ContainsOnly(this._selectedItems, typeof(Content), typeof(FunctionalArea), typeof(PositionGroup))))
			{
				NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.MixedObjectTypes);
				return false;
			}

			Boolean itemsWithAutoArrangeSet = false;

			Dictionary<FunctionalArea, Boolean> funcAreas = new Dictionary<FunctionalArea, Boolean>();

			foreach (ModelBase modelBase in _selectedItems)
			{
				if (modelBase is Content)
				{
					// check auto arrange
					if ((modelBase is ReactionContent) && (modelBase as ReactionContent).Definition != null &&
						!(modelBase as ReactionContent).Definition.IsSticky &&
						(((modelBase as ReactionContent).FunctionalArea as ReactionArea).IsAutoArrange))
					{
						modelBaseWithAutoArrangeSet.Add(modelBase);
						itemsWithAutoArrangeSet = true;
					}

					Content content = modelBase as Content;
					if (!funcAreas.ContainsKey(content.FunctionalArea))
					{
						funcAreas.Add(content.FunctionalArea, true);
					}
				}
				else if (modelBase is ReactionDefinition &&
					!(modelBase as ReactionDefinition).IsSticky &&
					(((modelBase as ReactionDefinition).ContentArea as ReactionArea).IsAutoArrange))
				{
					modelBaseWithAutoArrangeSet.Add(modelBase);
					itemsWithAutoArrangeSet = true;
				}
				if (modelBase is PositionGroup)
				{
					PositionGroup positionGroup = modelBase as PositionGroup;

					if (!funcAreas.ContainsKey(positionGroup.ContentArea))
					{
						funcAreas.Add(positionGroup.ContentArea, true);
					}
				}
			}

			// Any non-sticky reaction in an auto-arranged area cancels the move with an info
			// dialog, so the removal below runs only when that list is empty.
			if (itemsWithAutoArrangeSet)
			{
				ShowAutoArrangeAreaSelectedErrorMessage();
				return false;
			}

			foreach (ModelBase modelBase in modelBaseWithAutoArrangeSet)
			{
				this._selectedItems.Remove(modelBase);
			}

			// stop process if no items are on the list
			if (this._selectedItems.Count < 1)
			{
				return false;
			}

			// All contents and position groups must share one functional area; more than one area
			// refuses the move.
			if (funcAreas.Keys.Count > 1)
			{
				ContentMoveNotificationObjectArgs args = new ContentMoveNotificationObjectArgs();
				args.ReasonAbbr = ContentMoveNotificationObjectArgs.Reason.MixedFunctionalAreaTypes;
				args.ObjectsToMove = this._applicationController.SelectedItems;

				this._applicationController.NotifyStatus(StatusNotification.General, args);

				return false;
			}

			return true;
		}

		/// <summary>
		/// This method is invoke when left mouse button is up and content move mode with active rendering is on.
		/// </summary>
		protected override void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// listening is stopped on double call of mouse up - ignore double call
				if (!IsListening) return;

				// no mouse up is allowed while content move is in progress
				if (!_owner.IsInMoveContentState || !_applicationController.IsMoveObjectsToggleButtonChecked || _beginTranslationRunning)
				{
					// A release while the start animation is still running aborts the whole cycle:
					// handlers are detached and reattached, the moving renderers are disposed and
					// the selection is restored to full opacity.
					if (_beginTranslationRunning)
					{
						this.DetachMouseLeftButtonDown();
						this.DetachMouseLeftButtonUp();

						this._owner.IsInMoveContentState = false;
						this._endTranslationInvokeCount = 0;

						this.DetachMouseMove();

						this.ClearHighlightedPositionRenderers();

						// dispose all cell renderers
						foreach (VisualMovableContentRenderer renderer in this._movableContentRenderers)
						{
							renderer.DisposeRenderer();
						}

						this._movableContentRenderers.Clear();

						_beginTranslationRunning = false;

						this.SetSelectedItemsOpaque();

						AttachMouseLeftButtonDown();
						AttachMouseLeftButtonUp();

						this.StopListening();
					}

					// Reset is sent on every refused release so the cursor returns from No to
					// ScrollAll.
					_applicationController.NotifyStatus(StatusNotification.Reset, new ContentMoveNotificationObjectArgs());

					return;
				}

				this.DetachMouseMove();

				// Passing true restores the selected flag only when no functional area is
				// selected.
				this.UpdateIsSelectedFlagForSelectedItems(true);

				this.ClearHighlightedPositionRenderers();

				this.SetSelectedItemsOpaque();

				this._endTranslationInvokeCount = 0;
				this._endTranslationRendererCount = this._movableContentRenderers.Count;
				this._owner.IsInMoveContentState = false;

				// end move the visual movable renderers
				foreach (VisualMovableContentRenderer renderer in this._movableContentRenderers)
				{
					// Disposal of each renderer happens in EndTranslationCompleted, which also
					// decides whether the move command executes.
					renderer.TranslationCompleted += EndTranslationCompleted;
					renderer.EndTranslation(_owner, new Point(0, 0));
				}

				// renderers will be disposed in event end translation completed

				this._movableContentRenderers.Clear();

				_applicationController.NotifyStatus(StatusNotification.Reset, new ContentMoveNotificationObjectArgs());

				this.StopListening();
			}
			catch (Exception exc)
			{
				_applicationController.ShowErrorMessageDialog(exc.Message, exc);
			}
		}

		private void SetSelectedItemsOpaque()
		{
			// set the opacity of all actually selected renderers to 1.0 in order to indicate the move of it
			foreach (Position p in _applicationController.SelectedItemsToPositions)
			{
				IObjectRenderer selectionRenderer = this.Renderer.GetObjectRenderer(p);

				if (selectionRenderer != null)
				{
					selectionRenderer.Opacity = 1;
					if (selectionRenderer is VisualPositionRenderer)
					{
						(selectionRenderer as VisualPositionRenderer).SetPositionHasNoFunctionalArea = false;

						if (_positionHasFluidTransport.ContainsKey(p) && _positionHasFluidTransport[p])
						{
							(selectionRenderer as VisualPositionRenderer).HasFluidTransport = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// This method is invoked when a positions animated move is finished.
		/// </summary>
		private void EndTranslationCompleted(object sender, VisualTranslationEventArgs e)
		{
			try
			{
				_endTranslationInvokeCount++;
				// The count is the number of renderers started in CreateVisualMovableContentRenderers
				// (at most five), taken before the list is cleared in MouseLeftButtonUp.
				Int32 rendererCount = this._endTranslationRendererCount;

				e.Renderer.TranslationCompleted -= EndTranslationCompleted;
				e.Renderer.DisposeRenderer();

				this.Renderer.Render();

				_owner.IsInMoveContentState = false;

				// programm move content
				if ((_endTranslationInvokeCount == rendererCount) &&
					_lastTargetPosition != null &&
					_lastTargetPosition != _hoveredPosition &&
					this._applicationController.LastSentStatusNotification == StatusNotification.Reset)
				{
					// get positions in correct order for copy 

					List<Position> originalPositionsForForm = GetOriginalSelectedPositionsInCorrectOrder();

					ReadOnlyCollection<Position> positionsForMove = _lastTargetPosition.Plate.GetPositionsOnPlateForSourcePositionShape(originalPositionsForForm, _lastTargetPosition, true);

					// When the shape copy is not possible from the hovered-first order, the
					// command receives the positions in plain selection order instead, while
					// positionsForMove was already computed from the hovered-first order.
					if (!(_lastTargetPosition.Plate.IsFormCopyPossible(originalPositionsForForm, _lastTargetPosition, true)))
					{
						originalPositionsForForm = ModelBaseToPositionHelper.ModelBaseToPositions(this._selectedItems).ToList();
					}

					if (positionsForMove.Count > 0)
					{
						ContentObjectsMoveCommand command = new ContentObjectsMoveCommand(this._selectedItems, originalPositionsForForm.AsReadOnly(), positionsForMove, this._applicationController);
						CUndoManager.GetInstance().Execute(command);

					}
				}
			}
			catch (Exception exc)
			{
				_applicationController.ShowErrorMessageDialog(exc.Message, exc);
			}
		}

		/// <summary>
		/// This method handles the mouse move event in content move mode.
		/// </summary>
		protected override void MouseMove(object sender, MouseEventArgs e)
		{
			Point pos = e.GetPosition(_owner);
			IObjectRenderer objRenderer = this.Renderer.GetObjectRendererAtPosition(pos);

			if (objRenderer is VisualPositionRenderer)
			{
				VisualPositionRenderer positionRenderer = objRenderer as VisualPositionRenderer;

				// ValidateTarget also stores the hovered position as the drop target, even when it
				// refuses it.
				if (!ValidateTarget(positionRenderer))
					return;

				// clear the highlighted areas
				ClearHighlightedPositionRenderers();

				Position targetPosition = positionRenderer.WrappedObject as Position;

				var originalSelectedPositionsInCorrectOrder = GetOriginalSelectedPositionsInCorrectOrder();

				ReadOnlyCollection<Position> positionsForMove = targetPosition.Plate.GetPositionsOnPlateForSourcePositionShape(originalSelectedPositionsInCorrectOrder, targetPosition, true);

				if (positionsForMove.Count < 1)
				{
					NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.NotEnoughPositionsFree);
					return;
				}

				foreach (Position position in positionsForMove)
				{
					VisualPositionRenderer destinationPositionRenderer = this.Renderer.GetObjectRenderer(position) as VisualPositionRenderer;

					if (destinationPositionRenderer != null)
					{
						// select the destination renderer
						destinationPositionRenderer.IsSelected = true;

						// The hovered target is fully opaque and the rest of the shape is shown at
						// 0.6, marking the anchor of the shape.
						if (destinationPositionRenderer.WrappedObject == targetPosition)
						{
							destinationPositionRenderer.Opacity = 1;
						}
						else
						{
							destinationPositionRenderer.Opacity = 0.6;
						}

						this._highlightedShapePositionRenderers.Add(destinationPositionRenderer);
					}
				}

				this.Renderer.Render();
			}
			else
			{
				ClearHighlightedPositionRenderers();
				// Leaving all positions clears the drop target so a release there moves nothing.
				_lastTargetPosition = null;
			}

			// Reapplied on each move because highlight clearing resets opacities to 1, which can
			// include source positions.
			SetOriginalSelectedPositionsOpacity(0.3);

			// Sent only when needed so a valid target clears an earlier refusal message without
			// repeating the Reset notification.
			if (this._applicationController.LastSentStatusNotification != StatusNotification.Reset)
			{
				this._applicationController.NotifyStatus(StatusNotification.Reset, new ContentMoveNotificationObjectArgs());
			}
		}

		private List<Position> GetOriginalSelectedPositionsInCorrectOrder()
		{
			List<Position> originalPositionsForForm = ModelBaseToPositionHelper.ModelBaseToPositions(this._selectedItems).ToList();

			// we have to shift the target position to index 0 of this list because otherwise on multiple workflow queues the target might not be in
			// the first position of the selected content area queue
			if (originalPositionsForForm.Contains(_hoveredPosition))
			{
				originalPositionsForForm.Remove(_hoveredPosition);
				originalPositionsForForm.Insert(0, _hoveredPosition);
			}

			return originalPositionsForForm;
		}

		private Boolean ValidateTarget(VisualPositionRenderer positionRenderer)
		{
			// Tip carriers and waste areas are always refused as targets.
			this._lastTargetPosition = positionRenderer.WrappedObject as Position;

			if (this._lastTargetPosition.Allocation is Tip)
			{
				NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.TargetPositionIsTip);
				this.ClearHighlightedPositionRenderers();
				return false;
			}

			if (this._lastTargetPosition.FunctionalArea is WasteArea)
			{
				NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.TargetPositionIsWaste);
				this.ClearHighlightedPositionRenderers();
				return false;
			}

			// check if the clicked object does belong to a functional area (empty shape and position group)
			// or if the clicked object is a reaction or sample content (functional area is set to null)
			if (this._applicationController.GetCurrentProject().FindFunctionalAreaForPosition(this._lastTargetPosition) != null ||
				(this._lastTargetPosition.Allocation is Well && (this._lastTargetPosition.Allocation as Well).IsAlternativeWell == true))
			{
				if (ModelBaseToPositionHelper.ModelBaseToPositions(this._selectedItems).Contains(this._lastTargetPosition))
				{
					return true;
				}
				NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason.TargetPositionHasFunctionalArea);
				ClearHighlightedPositionRenderers();

				return false;
			}

			return true;
		}

		private void NotifyStatusMessage(ContentMoveNotificationObjectArgs.Reason reason)
		{
			ContentMoveNotificationObjectArgs args = new ContentMoveNotificationObjectArgs();

			args.ReasonAbbr = reason;
			args.ObjectsToMove = this._applicationController.SelectedItems;

			this._applicationController.NotifyStatus(StatusNotification.General, args);

			return;
		}

		private void ClearHighlightedPositionRenderers()
		{
			// Render runs only when something was highlighted, avoiding a redraw on every mouse
			// move over empty space.
			if (_highlightedShapePositionRenderers.Count > 0)
			{
				foreach (VisualPositionRenderer r in this._highlightedShapePositionRenderers)
				{
					r.Opacity = 1;
					r.IsSelected = false;
				}

				this._highlightedShapePositionRenderers.Clear();
				this.Renderer.Render();
			}
		}

		#endregion

		#region IblogicExecutor Members

		/// <summary>
		/// <ibmethod>WFELogicExecutorBase.NotifyMouseLeave</ibmethod>
		/// This method handles a mouse leave event to end a possibly started content move cycle.
		/// </summary>
		public override void NotifyMouseLeave()
		{
			base.NotifyMouseLeave();

			try
			{
				// stop if content move mode is not active
				if (!IsListening) return;

				this.DetachMouseMove();

				this.ClearHighlightedPositionRenderers();

				this._endTranslationRendererCount = this._movableContentRenderers.Count;

				// set the opacity of all actually selected renderers to 1.0 in order to indicate the move of it
				foreach (Position p in _applicationController.SelectedItemsToPositions)
				{
					IObjectRenderer selectionRenderer = this.Renderer.GetObjectRenderer(p);

					if (selectionRenderer != null)
					{
						selectionRenderer.Opacity = 1;
						if (selectionRenderer is VisualPositionRenderer)
						{
							(selectionRenderer as VisualPositionRenderer).SetPositionHasNoFunctionalArea = false;

							if (_positionHasFluidTransport.ContainsKey(p) && _positionHasFluidTransport[p])
							{
								(selectionRenderer as VisualPositionRenderer).HasFluidTransport = true;
							}
						}
					}
				}

				// end move the visual movable renderers
				foreach (VisualMovableContentRenderer renderer in this._movableContentRenderers)
				{
					renderer.TranslationCompleted += EndTranslationCompleted;
					renderer.EndTranslation(this._owner, new Point(0, 0));
				}

				// renderers will be disposed in event end translation completed

				_applicationController.NotifyStatus(StatusNotification.Reset, new ContentMoveNotificationObjectArgs());

				this.StopListening();
			}
			catch (Exception exc)
			{
				_applicationController.ShowErrorMessageDialog(exc.Message, exc);
			}
		}
		#endregion IblogicExecutor Members
	}
}
