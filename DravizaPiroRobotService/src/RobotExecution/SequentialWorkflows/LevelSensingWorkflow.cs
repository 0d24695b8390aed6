using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Senses the fluid level in a well: from the first coordinates handed over with IsExecute the
    /// tip goes down until it touches fluid, not below the Z of the second ones. The parent gets
    /// IsExecuted with the coordinates (pump height) where fluid was found, or IsError when the
    /// robot found none (NotEnoughFluidLeftException) or failed.
    /// </summary>
    public class LevelSensingWorkflow : RobotStepWorkflow
    {
        protected override object ExecuteStep(object data)
        {
            var positions = (IList<Coordinates3D>)data;
            // The head travels to another well at the safe height.
            Coordinates3D current = RobotApi.GetCurrentCoordinates();
            if (!RobotApi.AreCoordinatesEqual(positions[0].to2D(), current.to2D()) && current.Z < RobotApi.UpperZPosition)
            {
                MoveToJob.MoveTo(new Coordinates3D(current.to2D(), RobotApi.UpperZPosition));
            }
            RobotApi.DoLevelSensing(new PositionXYZ(positions[0]), positions[1].Z);
            return RobotApi.GetCurrentCoordinates();
        }
    }
}
