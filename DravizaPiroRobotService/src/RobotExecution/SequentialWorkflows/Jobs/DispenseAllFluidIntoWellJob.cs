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
            Tip tip = ExecutionParamHolder.GetInstance().LoadedTip;
            AspirationWorkflow.MoveAboveWell(_robotApi, _well, tip);
            _robotApi.DispenseAll(new PositionXYZ(_well.GetRobotUpperEdgeCoordinatesForTip(tip)));
        }
    }
}
