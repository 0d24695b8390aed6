/*
 * Drags a plate on the workspace to another arrestor of the robot's base plate and commits the
 * move as an undoable command. A left press on a plate, with the move toggle on, starts a renderer
 * translation unless reaction groups span several plates; in that case a status text is shown
 * instead. During the drag, mouse moves pass the arrestor in range to the owner, and translation
 * events shift the ends of connected fluid transports. Release ends the translation at the nearest
 * free arrestor or with none. The completion handler then commits or reverts the move, resets
 * offsets and unsubscribes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.ViewModels.ViewModels;
using System.Linq;
using Draviza.Piro.Domain.FunctionalAreas;
using System.Collections.ObjectModel;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.AppController.UndoManagerCommands;

namespace Draviza.Piro.ViewModels.LogicExecutor
{
	public class PlateMoveLogicExecutor : WFELogicExecutorBase
    {
        //== PRIVATE MEMBERS ==========================================================

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "PlateMoveLogicExecutor");

        //== CONSTRUCTOR ==============================================================

        public PlateMoveLogicExecutor(WorkspaceFrameworkElement wfe)
            : base(wfe)
        {
        }

        //== INIT OBJECT ==============================================================

        public override void Init()
        {
			// Attach listeners.
            AttachMouseDown();
            // Mouse move is not attached here; MouseDown attaches it only when a drag starts, and
            // MouseUp detaches it.
            AttachMouseUp();
        }

        //== MOUSE STATES =============================================================

        protected override void MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed || this._owner.MouseLeftButtonDownHittedObject == null || !(this._owner.MouseLeftButtonDownHittedObject is Plate))
                    return;
                // With the move toggle off, a press on a plate is ignored.
                if (!this._applicationController.IsMoveObjectsToggleButtonChecked)
                    return;
                if (this.IsComprehensivePlateReactionAreaCreated)
                {
                    // The refusal is only reported on the status bar. No drag state is set, so the
                    // next MouseUp clears the text and returns early.
                    string str = this._moduleTexts.GetText("UnableToMovePlate_ComprehensiveReactionAreaAvailable", "This plate cannot be moved because there is a reaction area defined on the plate which continues on another one.");
                    WriteTextToStatusbarNotificationObjectArgs status = new WriteTextToStatusbarNotificationObjectArgs(str, false);
                    this._applicationController.NotifyStatus(StatusNotification.TransportStepRegistered, (StatusNotificationObjectBase) status);
                }
                else
                {
                    // The move state is set first because MouseMove, MouseUp and NotifyMouseLeave
                    // all check it. The moving handler subscribed here is removed again in
                    // PlateRendererTranslationCompleted.
                    this._owner.IsInMovePlateState = true;
                    this.IsListening = true;
                    VisualPlateRenderer objectRenderer = this._owner.Renderer.GetObjectRenderer(this._owner.MouseLeftButtonDownHittedObject) as VisualPlateRenderer;
                    objectRenderer.TranslationMoving += new ObjectRenderer.VisualTranslationEventHandler(this.PlateRendererTranslationMoving);
                    objectRenderer.BeginTranslation(this._owner, new Point(0.0, 0.0));
                    this.AttachMouseMove();
                }
            }
            catch (Exception ex)
            {
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// True when the clicked plate must not be moved because reaction groups cross plate
        /// borders. The normalization check looks at every normalization group, not only those on
        /// the clicked plate, so any group spread over several plates blocks every plate move.
        /// </summary>
        protected bool IsComprehensivePlateReactionAreaCreated
        {
            get
            {
                Plate hittedObject = this._owner.MouseLeftButtonDownHittedObject as Plate;

                if (hittedObject == null)
                    return false;

                ReactionArea reactionArea = this._applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
                NormalizationArea normalizationArea = this._applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();

                // Test ob auf dem zu verschiebenden Platte Reaktionsgruppen liegen,
                // die auf mehr als eine Platte verteilt sind. Solche Platten dürfen
                // nicht verschoben werden.
                if (normalizationArea != null)
                {
                    foreach (PositionGroup na in normalizationArea.PositionGroups)
                    {
                        if (na.Plates.Count() > 1)
                            return true;
                    }
                }

                if (reactionArea == null)
                    return false;

                // Only positions of the clicked plate that belong to the reaction area are
                // examined. A sticky definition blocks the move when it spans two or more plates;
                // otherwise the scan goes on to the next position.
                foreach (Position p in hittedObject.Positions)
                {
                    if (!reactionArea.Positions.Contains(p))
                        continue;

                    ReactionDefinition rd = reactionArea.FindReactionDefinitionForPosition(p);

                    if (rd != null && rd.IsSticky)
                    {
                        if (rd.FindPlatesForStorageDefinition.Count < 2)
                            continue;
                        else
                            return true;
                    }

                    // For a position without a sticky definition, the whole reaction area is
                    // checked. If the area lies on one plate or none, the result is false at once;
                    // otherwise any other plate carrying non-sticky reactions blocks the move.
                    // Example: an area on plates A and B, with A clicked and a position on B that
                    // has no group, gives true.
                    ReadOnlyCollection<Plate> plates = reactionArea.FindPlatesForReactionArea;

                    if (plates.Count > 1)
                    {
                        foreach (Plate plate in plates)
                        {
                            if (plate != hittedObject && FindNonStickyReactionsOnPlate(plate))
                                return true;
                        }
                    }
                    else
                        return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Reports whether a plate has a reaction-area position with no position group, or with a
        /// group that is a non-sticky reaction definition. Each group of such a position is read as
        /// a ReactionDefinition.
        /// </summary>
        private bool FindNonStickyReactionsOnPlate(Plate plate)
        {
            bool result = false;

            foreach (Position p in plate.Positions)
            {
                if (p.FunctionalArea is ReactionArea)
                {
                    ReadOnlyCollection<PositionGroup> gr = p.PositionGroups;
                    if (gr.Count < 1)
                    {
                        result = true;
                        break;
                    }

                    // FirstOrDefault yields null when every group is sticky, so a plate whose
                    // reaction positions are all sticky returns false.
                    ReactionDefinition rd = gr.Where(g => !(g as ReactionDefinition).IsSticky).Select(g => g as ReactionDefinition).FirstOrDefault();
                    if (rd != null)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        //== EVENT HANDLING ===========================================================

        private void PlateRendererTranslationMoving(object sender, VisualTranslationEventArgs e)
        {
            try
            {
                // Called for each translation step of the dragged plate. Every fluid transport
                // touching that plate gets the plate's current delta, so its drawn end follows the
                // drag.
                Plate plate = e.Object1 as Plate;
                if (plate != null)
                {
                    VisualPlateRenderer plateRenderer = this.Renderer.GetObjectRenderer(plate) as VisualPlateRenderer;
                    ReadOnlyCollection<FluidTransport> souceFluidTransports = this._applicationController.GetCurrentProject().FindFluidTransportsForPlate(plate, FluidTransportDirection.Outgoing);
                    ReadOnlyCollection<FluidTransport> targetFluidTransports = this._applicationController.GetCurrentProject().FindFluidTransportsForPlate(plate, FluidTransportDirection.Incoming);
                    foreach (IObjectRenderer iobjectRenderer in this.Renderer.GetFluidTransportRenderers())
                    {
                        // Outgoing transports receive the delta as TargetOffset and incoming ones
                        // as SourceOffset; a transport in both lists gets both. The offsets are
                        // zeroed again in PlateRendererTranslationCompleted.
                        if (souceFluidTransports.Contains(iobjectRenderer.WrappedObject as FluidTransport))
                            (iobjectRenderer as VisualFluidTransportRenderer).TargetOffset = plateRenderer.DeltaTranslation;
                        if (targetFluidTransports.Contains(iobjectRenderer.WrappedObject as FluidTransport))
                            (iobjectRenderer as VisualFluidTransportRenderer).SourceOffset = plateRenderer.DeltaTranslation;
                    }
                    // Rendering on every step keeps the transports in step with the plate while it
                    // is dragged.
                    this.Renderer.Render();
                }
            }
            catch (Exception ex)
            {
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        protected override void MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this._applicationController.NotifyStatus(StatusNotification.NoNotification, null);
                if (!this._owner.IsInMovePlateState || this._owner.MouseLeftButtonDownHittedObject == null || (!(this._owner.MouseLeftButtonDownHittedObject is Plate)))
                    return;
                // Mouse move is detached first, so no arrestor activation runs while the
                // translation ends.
                this.DetachMouseMove();
                Plate plate = this._owner.MouseLeftButtonDownHittedObject as Plate;
                VisualPlateRenderer objectRenderer = this.Renderer.GetObjectRenderer((ModelBase)plate) as VisualPlateRenderer;
                Point deltaTranslation = objectRenderer.DeltaTranslation;
                Plate movedPlate = plate;
                double arrestorX = movedPlate.ParentArrestor.Coordinates.X;
                double arrestorY = movedPlate.ParentArrestor.Coordinates.Y;
                // The drop point is the plate's current arrestor position plus the drag delta,
                // without the view translation that MouseMove adds. Example: an arrestor at (1000,
                // 2000) and a delta of (150, -50) give (1150, 1950), which is matched against
                // arrestors within 30000.
                double x = arrestorX + deltaTranslation.X;
                double y = arrestorY + deltaTranslation.Y;
                Coordinates coordinates = new Coordinates(x, y);
                Arrestor arrestor = this._applicationController.GetCurrentProject().Robot.BasePlate.FindNearestArrestor(coordinates, 30000.0);
                // Every branch subscribes the completion handler before EndTranslation, so that
                // handler commits or reverts the move and then unsubscribes. Passing a null
                // arrestor tells it that there is no target.
                if (arrestor == null)
                {
                    objectRenderer.TranslationCompleted += new ObjectRenderer.VisualTranslationEventHandler(this.PlateRendererTranslationCompleted);
                    objectRenderer.EndTranslation(this._owner, new Point(this.Renderer.TranslateTransformation.X, this.Renderer.TranslateTransformation.Y), null);
                }
                else
                {
                    BasePlate basePlate = this._applicationController.GetCurrentProject().Robot.BasePlate;
                    // The target must accept the plate and be free; an occupied or unsuitable
                    // arrestor ends the drag like a miss.
                    if (basePlate.IsAddPlatePossible(movedPlate, arrestor) && basePlate.GetPlateOnArrestor(arrestor) == null)
                    {
                        // The end point is the distance between the two arrestors plus the view
                        // translation. Example: a target X of 3000, a current X of 1000 and a view
                        // translation X of 10 give an offsetX of 2010.
                        double offsetX = arrestor.Coordinates.X - movedPlate.ParentArrestor.Coordinates.X + this.Renderer.TranslateTransformation.X;
                        double offsetY = arrestor.Coordinates.Y - movedPlate.ParentArrestor.Coordinates.Y + this.Renderer.TranslateTransformation.Y;
                        objectRenderer.TranslationCompleted += new ObjectRenderer.VisualTranslationEventHandler(this.PlateRendererTranslationCompleted);
                        objectRenderer.EndTranslation(this._owner, new Point(offsetX, offsetY), arrestor);
                    }
                    else
                    {
                        objectRenderer.TranslationCompleted += new ObjectRenderer.VisualTranslationEventHandler(this.PlateRendererTranslationCompleted);
                        objectRenderer.EndTranslation(this._owner, new Point(this.Renderer.TranslateTransformation.X, this.Renderer.TranslateTransformation.Y), null);
                    }//else
                }//else
            }
            catch (Exception ex)
            {
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void PlateRendererTranslationCompleted(object sender, VisualTranslationEventArgs e)
        {
            // The renderer is taken outside the try block, so the finally block can unsubscribe
            // from it even when committing fails.
            VisualPlateRenderer plateRenderer = e.Renderer as VisualPlateRenderer;
            try
            {
                Plate plate = e.Object1 as Plate;
                Arrestor arrestor = e.Object2 as Arrestor;
                if (arrestor != null)
                {
                    // The HasPlate flags of the old and new arrestor renderers are swapped before
                    // PlateMoveCommand runs, and the old arrestor is read from
                    // plate.ParentArrestor.
                    VisualArrestorRenderer renderer = this.Renderer.GetObjectRenderer((ModelBase)plate.ParentArrestor) as VisualArrestorRenderer;
                    if (renderer != null)
                        renderer.HasPlate = false;
                    renderer = this.Renderer.GetObjectRenderer((ModelBase)arrestor) as VisualArrestorRenderer;
                    if (renderer != null)
                        renderer.HasPlate = true;
                    PlateMoveCommand plateMoveCommand = new PlateMoveCommand(plate, arrestor, this._applicationController);
                    // Executing through the undo manager makes the plate move undoable.
                    CUndoManager.GetInstance().Execute(plateMoveCommand);
                    plateRenderer.Invalidate();
                    IObjectRenderer or = this.Renderer.GetObjectRenderer((ModelBase)arrestor);
                    or.Invalidate();
                }
                else
                {
                    // Without a target arrestor the move is dropped. The original arrestor is
                    // marked occupied again, and the segment renderers of a fluid plate are
                    // invalidated so that they redraw.
                    Arrestor parentArrestor = plate.ParentArrestor;
                    IObjectRenderer objectRenderer = this.Renderer.GetObjectRenderer((ModelBase)parentArrestor);
                    ((VisualArrestorRenderer)objectRenderer).HasPlate = true;

                    if (plate is FluidPlate)
                    {
                        foreach (Segment segment in (plate as FluidPlate).Segments)
                        {
                            if (this.Renderer.RendererExists(segment))
                            {
                                IObjectRenderer segRenderer = this.Renderer.GetObjectRenderer(segment);
                                segRenderer.Invalidate();
                            }
                        }

                    }
                }

                // The offsets of all transport renderers are reset, not only those that were
                // shifted during the drag.
                foreach (VisualFluidTransportRenderer r in this.Renderer.GetFluidTransportRenderers())
                {
                    r.SourceOffset = new Point(0, 0);
                    r.TargetOffset = new Point(0, 0);
                }

                this.Renderer.Render();
                this._owner.IsInMovePlateState = false;
            }
            catch (Exception ex)
            {
                this._applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
            finally
            {
                if (plateRenderer != null)
                {
                    // Removing a newly created delegate for the same method and target detaches
                    // the earlier subscription, so each drag starts with fresh handlers.
                    plateRenderer.TranslationCompleted -= new ObjectRenderer.VisualTranslationEventHandler(this.PlateRendererTranslationCompleted);
                    plateRenderer.TranslationMoving -= new ObjectRenderer.VisualTranslationEventHandler(this.PlateRendererTranslationMoving);
                    this.IsListening = false;
                }
            }
        }

        protected override void MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // During a drag, the point checked is the arrestor position plus the drag delta plus
            // the view translation. The arrestor found within 30000 of that point is passed to the
            // owner's ActivateArrestor.
            if (!this._owner.IsInMovePlateState)
                return;
            VisualPlateRenderer objectRenderer = this.Renderer.GetObjectRenderer(this._owner.MouseLeftButtonDownHittedObject) as VisualPlateRenderer;
            if (objectRenderer == null)
                return;
            Point deltaTranslation = objectRenderer.DeltaTranslation;
            Plate movedPlate = this._owner.MouseLeftButtonDownHittedObject as Plate;
            double arrestorX = movedPlate.ParentArrestor.Coordinates.X;
            double arrestorY = movedPlate.ParentArrestor.Coordinates.Y;
            double x = arrestorX + deltaTranslation.X + this.Renderer.TranslateTransformation.X;
            double y = arrestorY + deltaTranslation.Y + this.Renderer.TranslateTransformation.Y;
            Arrestor arrestor = this._owner.FindArrestorInRange(new Point(x, y), 30000.0);
            this._owner.ActivateArrestor(arrestor, null);
        }

        public override void NotifyMouseLeave()
        {
            // Leaving the element always clears IsListening. If a drag is active with the move
            // toggle on, it is ended at a zero offset with no target arrestor, and the move state
            // is cleared.
            base.NotifyMouseLeave();
            this.IsListening = false;
            if (!this._owner.IsInMovePlateState || !this._applicationController.IsMoveObjectsToggleButtonChecked || !this._owner.IsInMovePlateState)
                return;
            VisualPlateRenderer objectRenderer = this.Renderer.GetObjectRenderer(this._owner.MouseLeftButtonDownHittedObject) as VisualPlateRenderer;
            if (objectRenderer == null)
                return;
            objectRenderer.EndTranslation(this._owner, new Point(0.0, 0.0), null);
            this._owner.IsInMovePlateState = false;
        }
    }
}
