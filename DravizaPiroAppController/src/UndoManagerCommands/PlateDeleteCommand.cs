using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    /// <summary>
    /// Takes plates off the robot's base plate; undo puts each plate back on the arrestor it stood
    /// on.
    /// </summary>
    public class PlateDeleteCommand : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private List<Plate> _platesToDelete;
        private Dictionary<Plate, Arrestor> _plateToArrestorMapping = new Dictionary<Plate, Arrestor>();
        private List<Plate> _deselectedPlates = new List<Plate>();

        public PlateDeleteCommand(IEnumerable<Plate> platesToDelete, IApplicationController applicationController)
        {
            _applicationController = applicationController;
            _platesToDelete = platesToDelete.ToList();
        }

        public override void Execute()
        {
            _plateToArrestorMapping.Clear();
            _deselectedPlates.Clear();

            BasePlate basePlate = _applicationController.GetCurrentProject().Robot.BasePlate;
            foreach (Plate plate in _platesToDelete)
            {
                // The arrestor is read before removal, since undo needs it to put the plate back.
                _plateToArrestorMapping[plate] = plate.ParentArrestor;

                // A removed plate must not stay selected.
                if (_applicationController.SelectedItems.Contains(plate))
                {
                    _applicationController.RemoveSelectedItem(plate);
                    _deselectedPlates.Add(plate);
                }

                // The base plate runs the project's remove rules, so the positions of tip racks
                // and waste plates leave their areas.
                basePlate.RemovePlate(plate);
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged,
                    null, _platesToDelete, this);
            }
        }

        public override void UndoExecute()
        {
            BasePlate basePlate = _applicationController.GetCurrentProject().Robot.BasePlate;
            foreach (Plate plate in _platesToDelete)
            {
                basePlate.AddPlate(plate, _plateToArrestorMapping[plate]);
            }

            foreach (Plate plate in _deselectedPlates)
            {
                _applicationController.AddSelectedItem(plate);
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged,
                    _platesToDelete, null, this);
            }
        }
    }
}
