/*
 * Resets the workspace view to fit the screen through the WorkspaceFrameworkElement. The element
 * is held in a static field shared by all instances; the first constructor that finds a
 * composition container fetches it, and later instances reuse it. CanExecute enables the command
 * only when the view is zoomed, or panned away from its reference translation.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class ZoomFitScreenApplicationCommand : ApplicationCommandBase
    {
        /// <summary>
        /// Because the field is static, the container lookup runs until it succeeds once; it stays
        /// null while no container has been available.
        /// </summary>
        private static WorkspaceFrameworkElement _workspaceFrameworkElement;

        public ZoomFitScreenApplicationCommand(IApplicationController ctrl)
            : base(ctrl)
        {
            try
            {
                // Both constructors run the same lazy lookup; a null container skips it and leaves
                // the field for a later instance to fill.
                if (_workspaceFrameworkElement == null)
                {
                    if (ApplicationContext.Context().CompositionContainer != null)
                    {
                        _workspaceFrameworkElement = ApplicationContext.Context().CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();
                    }
                }
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
        }

        public ZoomFitScreenApplicationCommand()
        {
            try
            {
                if (_workspaceFrameworkElement == null)
                {
                    if (ApplicationContext.Context().CompositionContainer != null)
                    {
                        _workspaceFrameworkElement = ApplicationContext.Context().CompositionContainer.GetExportedValue<WorkspaceFrameworkElement>();
                    }
                }
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Without a renderer or translation there is no view state to compare against, so the
            // command is off.
            if (_workspaceFrameworkElement.Renderer == null || _workspaceFrameworkElement.Renderer.TranslateTransformation == null)
            {
                return false;
            }
            else
            {
                // The result is true if the view is zoomed or shifted: ScaleX 1.5 gives true,
                // while ScaleX 1 with a translation equal to TranslationCoordinates gives false
                // because nothing differs from the reference.
                return ((_workspaceFrameworkElement.ScaleTransform.ScaleX != 1) ||
                            (_workspaceFrameworkElement.Renderer.TranslateTransformation.X != _workspaceFrameworkElement.Renderer.TranslationCoordinates.X) ||
                            (_workspaceFrameworkElement.Renderer.TranslateTransformation.Y != _workspaceFrameworkElement.Renderer.TranslationCoordinates.Y));
            }
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                _workspaceFrameworkElement.ZoomFitScreen();
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
        }

    }
}
