using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotAPI.Interface;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    /// <summary>
    /// Empties the tip into a well: the head goes over the well's top edge at the safe height and
    /// dispenses all it holds there.
    /// </summary>
    public class DispenseAllFluidIntoWellJob : IRobotJob
    {
        private readonly Well _well;
        private IRobotAPI _robotApi;

        public DispenseAllFluidIntoWellJob(Well well)
        {
            _well = well;
        }

        public void Init(IApplicationController applicationController, IRobotAPI robotApi)
        {
            _robotApi = robotApi;
        }

        public void Execute()
        {
            Coordinates3D upperEdge = _well.GetRobotUpperEdgeCoordinatesForTip(ExecutionParamHolder.GetInstance().LoadedTip);
            Coordinates3D current = _robotApi.GetCurrentCoordinates();
            var positions = new List<Coordinates3D>();
            if (!_robotApi.AreCoordinatesEqual(upperEdge.to2D(), current.to2D()) && current.Z < _robotApi.UpperZPosition)
            {
                positions.Add(new Coordinates3D(current.to2D(), _robotApi.UpperZPosition));
            }
            positions.Add(upperEdge);
            MoveToJob.MoveTo(positions);
            _robotApi.DispenseAll(new PositionXYZ(upperEdge));
        }
    }
}
