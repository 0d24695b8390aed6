using System;
using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Measures the length of the loaded tip: the tip senses its rack's adjustment point
    /// (TipPlate.TipAdjustmentCoordinates, relative to the rack) and the difference to the height
    /// expected there becomes the rack's TipAdjustmentDeltaZ. Having touched the rack, the tip is
    /// then exchanged unless ShouldDisableDiposeTipAfterTipLengthCheck is set. The parent, the
    /// AdjustTipJob waiting for it, gets IsExecutionBroken when done and IsError on failure.
    /// </summary>
    public class AdjustTipWorkflow : StateEventQueueProcessorBase
    {
        public bool ShouldDisableDiposeTipAfterTipLengthCheck { get; set; }

        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsExecute:
                    SwitchState(State.Executing);
                    try
                    {
                        AdjustLoadedTip();
                    }
                    catch (Exception e)
                    {
                        NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(e));
                        break;
                    }
                    if (ShouldDisableDiposeTipAfterTipLengthCheck)
                    {
                        NotifyEvent(NotificationEvent.IsExecuted);
                        break;
                    }
                    ChildEventQueueProcessor = new DisposeAndFetchTipWorkflow();
                    ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);
                    ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute);
                    break;

                case NotificationEvent.Enum.IsExecuted:
                    DisposeChildProcessor();
                    SwitchState(State.Finished);
                    ParentListener.NotifyEvent(NotificationEvent.IsExecutionBroken);
                    break;

                default:
                    HandleDefaultEvent(eventCommand);
                    break;
            }
        }

        private void AdjustLoadedTip()
        {
            Tip tip = ExecutionParamHolder.GetInstance().LoadedTip;
            var tipPlate = (TipPlate)tip.Position.Plate;
            tipPlate.TipAdjustmentDeltaZ = 0;

            // The rack's origin is the tip's robot coordinates less the tip's place on the rack.
            Coordinates3D adjustment = tipPlate.TipAdjustmentCoordinates;
            var xy = new Coordinates(tip.Position.RobotCoordinates.X - tip.Position.Coordinates.X + adjustment.X,
                tip.Position.RobotCoordinates.Y - tip.Position.Coordinates.Y + adjustment.Y);
            int expectedTipEnd = adjustment.Z + tipPlate.PositionOffset.Z;

            if (RobotApi.GetCurrentZAxisPosition() < RobotApi.UpperZPosition)
            {
                MoveToJob.MoveTo(new Coordinates3D(RobotApi.GetCurrentCoordinates().to2D(), RobotApi.UpperZPosition));
            }
            RobotApi.DoTipAdjustmentLevelSensing(xy, new List<int>
            {
                tip.GetRobotPumpHeightForTipEndHeight(expectedTipEnd + Project.TipAdjustmentLevelSensingStartOverTipRack),
                tip.GetRobotPumpHeightForTipEndHeight(expectedTipEnd - Project.TipAdjustmentLevelSensingStartOverTipRack)
            });

            // A tip longer than its nominal length touches with the pump higher up, so the tip end
            // found is above the expected one; the delta then lifts the pump by that much.
            tipPlate.TipAdjustmentDeltaZ = expectedTipEnd - tip.GetRobotTipEndHeightForPumpHeight(RobotApi.GetCurrentZAxisPosition());
            tipPlate.IsAdjusted = true;
        }
    }
}
