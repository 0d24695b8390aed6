/*
 * Creates a normalization definition by copying selected items onto a workspace target: either the
 * position the pointer last hit or a dragged area of positions. Execute asks the shared
 * ITransportValidationService which selected items are valid sources for that target. It then
 * builds one of two undoable commands and runs it through the CUndoManager instance. A selection
 * of only sample groups passes on its first group; any other mix is flattened into samples and
 * positions. CanExecute repeats the hit test and the source validation, so the command is offered
 * only over a position outside any functional area.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.ViewModels.LogicExecutor;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Clipboard.Exceptions;



namespace Draviza.Piro.ViewModels.ApplicationCommands.Normalization
{
    public class NormalizationDefinitionCreateFormCopyAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// Resolved lazily from the composition container by whichever of Execute or CanExecute
        /// runs first, then reused.
        /// </summary>
        ITransportValidationService _transportValidationService;
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "NormalizationDefinitionCreateFormCopyAppCmd");

        #region "Constructors"

        public NormalizationDefinitionCreateFormCopyAppCmd(AppController.Interfaces.IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        #endregion

        #region ApplicationCommand"

        public NormalizationDefinitionCreateFormCopyAppCmd()
        {
        }

        #endregion

        public override void Execute(object parameter)
        {
            try
            {
                // Vertical is the default orientation; only a dragged area can change it.
                AreaOrientation areaOrientation = AreaOrientation.Vertical;
                bool parameterIsArea = false;

                WorkspaceFrameworkElement workspace = ApplicationContext.Context().CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();
                VisualRenderTarget visualRenderTarget = workspace.RenderTarget;
                // Captured before ResetCommand runs. The position it wraps is the target on the
                // single-position path.
                VisualPositionRenderer renderer = visualRenderTarget.LastHittedObjectRenderer as VisualPositionRenderer;
                workspace.ResetCommand.Execute(null);

                if (null == _transportValidationService)
                {
                    _transportValidationService = ApplicationContext.Context().CompositionContainer.GetExportedValue<ITransportValidationService>();
                }

                CUndoableCommand uCmd;

                List<ModelBase> sourceContents = new List<ModelBase>();

                // A position collection as the parameter marks an area drop. Without the area
                // selection logic executor, the command returns without doing anything.
                if (parameter is IEnumerable<Position>)
                {
                    var logic = workspace.GetLogicExecutorForType(typeof(AreaSelectionLogicExecutor)) as AreaSelectionLogicExecutor;
                    if (logic == null)
                        return;

                    var selectedArea = logic.SelectedArea;
                    // Example: an area 120 wide and 40 high (of either sign) is horizontal. A 50
                    // by 50 square stays vertical, because a tie keeps the default.
                    if (Math.Abs(selectedArea.Width) > Math.Abs(selectedArea.Height))
                        areaOrientation = AreaOrientation.Horizontal;
                    parameterIsArea = true;
                }

                ReadOnlyCollection<ModelBase> sources = _applicationController.SelectedItems;
                if (parameterIsArea)
                {
                    // For an area, validity is judged against its first position only.
                    sources = _transportValidationService.GetValidSourcesForTarget((parameter as IEnumerable<Position>).First(), sources);
                }
                else
                {
                    sources = _transportValidationService.GetValidSourcesForTarget(renderer.WrappedObject as Position, sources);
                }

                // With only sample groups, just sources[0] is passed on, so any further groups in
                // the selection are not copied.
                if (ListCompareTools.ContainsOnly(sources, typeof(SampleGroup)))
                {
                    if (parameterIsArea)
                    {
                        uCmd = new NormalizationDefinitionCreateOnPositionsUCmd(_applicationController, sources[0] as SampleGroup, parameter as IEnumerable<Position>, areaOrientation);
                    }
                    else
                    {
                        uCmd = new NormalizationDefinitionCreateFormCopyUCmd(_applicationController, sources[0] as SampleGroup, renderer.WrappedObject as Position);
                    }
                }
                else
                {
                    // Flattens the valid sources: a group contributes each entry of its
                    // ContentList, while samples and positions are added directly. Any other type
                    // is dropped.
                    foreach (ModelBase model in sources)
                    {
                        if (model is SampleGroup)
                        {
                            foreach (Content content in (model as SampleGroup).ContentList)
                            {
                                sourceContents.Add(content as Sample);
                            }
                        }
                        else if (model is Sample)
                        {
                            sourceContents.Add(model as Sample);    
                        }
                        else if (model is Position)
                        {
                            sourceContents.Add(model as Position);
                        }
                    }

                    if (parameterIsArea)
                    {
                        uCmd = new NormalizationDefinitionCreateOnPositionsUCmd(_applicationController, sourceContents, parameter as IEnumerable<Position>, areaOrientation);
                    }
                    else
                    {
                        uCmd = new NormalizationDefinitionCreateFormCopyUCmd(_applicationController, sourceContents, renderer.WrappedObject as Position);
                    }
                }

                CUndoManager uManager = CUndoManager.GetInstance();

                try
                {
                    // A NoPositionFreeException from the undoable command is swallowed, so a lack
                    // of free positions ends the command without a message.
                    uManager.Execute(uCmd);
                }
                catch (NoPositionFreeException)
                {}

            }
            catch (SampleGroupLimitReachedException)
            {
                // Reaching the sample group limit shows a warning instead of the generic error
                // dialog, because this catch comes before the general one.
                _applicationController.ShowWarningMessageDialog(_moduleTexts.GetText("SampleGroupLimitReached", "SampleGroupLimitReached"), false);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message , ex);
            }
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                //Return false if no project is selected, or the selected project is protected
                if (null != _applicationController.GetCurrentProject() && _applicationController.GetCurrentProject().IsPasswordProtected)
                {
                    // A missing project does not block the command; only a password-protected one
                    // does.
                    return false;
                }

                if (null == _transportValidationService)
                {
                    _transportValidationService = ApplicationContext.Context().CompositionContainer.GetExportedValue<ITransportValidationService>();
                }

                WorkspaceFrameworkElement workspace = ApplicationContext.Context().CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();
                VisualRenderTarget visualRenderTarget = workspace.RenderTarget;
                VisualPositionRenderer renderer = visualRenderTarget.LastHittedObjectRenderer as VisualPositionRenderer;
                // A renderer under the pointer is required even when the parameter is an area, so
                // this check can refuse an area drop.
                if (null == renderer)
                {
                    return false;
                }
                if (!(renderer.WrappedObject is Position))
                {
                    return false;
                }
                // Positions that already belong to a functional area are refused.
                if (null != (renderer.WrappedObject as Position).FunctionalArea)
                {
                    return false;
                }

                ReadOnlyCollection<ModelBase> sources;
                if (parameter is IEnumerable<Position>)
                {
                    // For an area, its first element is the validation target. The
                    // IEnumerable<ModelBase> test holds for a position collection through
                    // interface covariance.
                    sources = _transportValidationService.GetValidSourcesForTarget(parameter is IEnumerable<ModelBase> ? (parameter as IEnumerable<ModelBase>).First() : null, _applicationController.SelectedItems);
                }
                else
                {
                    sources = _transportValidationService.GetValidSourcesForTarget(renderer.WrappedObject as Position, _applicationController.SelectedItems);
                }

                // Accepted source kinds are dilution definitions, sample groups, positions and
                // samples. Each kind is tested separately with ContainsOnlyExactType, and any one
                // passing is enough.
                if (ListCompareTools.ContainsOnlyExactType(sources, typeof(DilutionDefinition)) || ListCompareTools.ContainsOnlyExactType(sources, typeof(SampleGroup)) || ListCompareTools.ContainsOnlyExactType(sources, typeof(Position)) || ListCompareTools.ContainsOnlyExactType(sources, typeof(Sample)))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Errors during the check are shown in a dialog, and the command then reports
                // itself as unavailable.
                _applicationController.ShowErrorMessageDialog(ex.Message , ex);
            }
            return false;
        }
    }
}
