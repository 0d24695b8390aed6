/*
 * Moves the robot at fast speed to a single XYZ target or through a list of targets, using the
 * IRobotAPI instance taken from the application context. The four public overloads accept either
 * PositionXYZ or Coordinates3D values and pass them to one of two private helpers. If the move
 * throws AxisPositionNotReachedException, an OK/Cancel dialog asks the operator whether to go on.
 * OK references the axes and repeats the move once. Cancel rethrows the original exception.
 */
using System.Collections.Generic;
using System.Windows;
using Draviza.Common.Texts;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.RobotAPI.Exceptions;
using Draviza.Piro.RobotService.RobotAPI.Interface;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    public class MoveToJob
    {        
        /// <summary>
        /// Shared texts cache for the dialog. Each lookup carries an English fallback string.
        /// </summary>
        private static ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "MoveToSubCommand");

        /// <summary>
        /// Converts the position to Coordinates3D so that it follows the same single-target path as
        /// the Coordinates3D overload.
        /// </summary>
        public static void MoveTo(PositionXYZ positionToMove)
        {            
            MoveToSingleTarget(new Coordinates3D(positionToMove.X, positionToMove.Y, positionToMove.Z));
        }

        public static void MoveTo(IList<PositionXYZ> positionsToMove)
        {
            // The conversion keeps the input order, and an empty list is passed on as an empty
            // list.
            var convertedPositions = new List<Coordinates3D>();
            foreach (var positionXyz in positionsToMove)
            {
                convertedPositions.Add(new Coordinates3D(positionXyz.X, positionXyz.Y, positionXyz.Z));
            }
            MoveToTargetCoordinates(convertedPositions);
        }

        public static void MoveTo(Coordinates3D targetCoordinate)
        {
            MoveToSingleTarget(targetCoordinate);
        }

        public static void MoveTo(IList<Coordinates3D> targetCoordinates)
        {
            MoveToTargetCoordinates(targetCoordinates);
        }

        private static void MoveToSingleTarget(Coordinates3D targetCoordinate)
        {
            var robotApi =
                ApplicationContext.Context().GetInstance<IRobotAPI>();
            try
            {
                robotApi.MoveToPosition(new PositionXYZ(targetCoordinate.X, targetCoordinate.Y, targetCoordinate.Z), RobotSpeedDef.Fast);
            }
            catch (AxisPositionNotReachedException)
            {
                // On Cancel the exception is rethrown without referencing the axes, unlike the
                // list path.
                if (!ShouldContinueRun())
                {
                    throw;
                }
                // The axes are referenced before the single retry. A failure during the retry is
                // not caught and propagates to the caller.
                robotApi.MoveToReference();
                robotApi.MoveToPosition(new PositionXYZ(targetCoordinate.X, targetCoordinate.Y, targetCoordinate.Z), RobotSpeedDef.Fast);
            }
            
        }

        private static void MoveToTargetCoordinates(IList<Coordinates3D> targetCoordinates)
        {
            var positionsToMove = new List<PositionXYZ>();

            foreach (var coordinate in targetCoordinates)
            {
                positionsToMove.Add(new PositionXYZ(coordinate.X, coordinate.Y, coordinate.Z));
            }
            var robotApi =
                ApplicationContext.Context().GetInstance<IRobotAPI>();
            try
            {
                robotApi.MoveToPosition(positionsToMove, RobotSpeedDef.Fast);
            }
            catch (AxisPositionNotReachedException)
            {
                // On Cancel the axes are still referenced before the exception is rethrown.
                if (!ShouldContinueRun())
                {
                    robotApi.MoveToReference();
                    throw;
                }
                robotApi.MoveToReference();
                // The retry sends the whole list again, starting from its first position.
                robotApi.MoveToPosition(positionsToMove, RobotSpeedDef.Fast);                
            }
        }

        private static bool ShouldContinueRun()
        {
            var errorMessage = _moduleTexts.GetText("StepLostDuringMoveMessage", "One of the axes has lost steps. It is necessary to reference the axes again. You can abort the run by clicking on cancel or resume by clicking on ok.");

            // Cancel is the default result. Any result other than OK makes the method return false
            // and ends the run.
            MessageBoxResult result = MessageBox.Show(errorMessage, _moduleTexts.GetText("Error", "Error"), MessageBoxButton.OKCancel,
                MessageBoxImage.Hand, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.OK)
            {
                return true;
            }
            return false;
        }
    }
}
