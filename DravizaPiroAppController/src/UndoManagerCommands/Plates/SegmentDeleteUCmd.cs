/*
 * Removes one segment from its plate and, on undo, adds it back to the plate named by the
 * segment's own FluidPlate reference. Both directions send a plate-changed notification that lists
 * only this segment, unless ShouldNotify is false.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Plates
{
    public class SegmentDeleteUCmd : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private Segment _segmentToDelete;

        public SegmentDeleteUCmd(Segment segment, IApplicationController applicationController)
        {
            _segmentToDelete = segment;
            _applicationController = applicationController;
        }

        public override void Execute()
        {
            // The plate comes from the segment itself, so the command stores no plate reference;
            // UndoExecute reads the same FluidPlate property to put the segment back.
            _segmentToDelete.FluidPlate.RemoveSegment(_segmentToDelete);

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged,
                    new List<Segment>() { _segmentToDelete }, null, this);
            }
        }

        public override void UndoExecute()
        {
            _segmentToDelete.FluidPlate.AddSegment(_segmentToDelete);

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged,
                    new List<Segment>() { _segmentToDelete }, null, this);
            }
        }
    }
}
