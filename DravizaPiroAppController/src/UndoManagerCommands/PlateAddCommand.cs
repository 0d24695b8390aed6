using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    /// <summary>
    /// Puts a copy of a plate on an arrestor of the robot's base plate; undo takes that copy off
    /// again. The copy is made once, so redo puts the very same plate back.
    /// </summary>
    public class PlateAddCommand : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private Plate _addedPlate;
        private Arrestor _arrestor;

        public PlateAddCommand(Plate plate, Arrestor arrestor, IApplicationController applicationController)
        {
            _applicationController = applicationController;
            _arrestor = arrestor;
            // The given plate is a template (e.g. chosen in the ribbon and added to several
            // arrestors), so a clone of it is put on the deck, marked as a regular plate.
            _addedPlate = plate.Clone();
            _addedPlate.IsClone = false;
            // The copy's positions and wells get ids of their own, as a project file keys them by id:
            // two copies of one plate would share the template's (a library plate's positions have none).
            foreach (ModelBase item in _addedPlate.Positions.Concat<ModelBase>(_addedPlate.Positions.Select(position => position.Allocation).OfType<Well>()))
            {
                item.ObjectId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// The plate that is put on the base plate (the copy of the given plate).
        /// </summary>
        public Plate AddedPlate
        {
            get { return _addedPlate; }
        }

        public override void Execute()
        {
            // The base plate runs the project's add rules, so tip racks and waste plates join the
            // tip and waste areas.
            _applicationController.GetCurrentProject().Robot.BasePlate.AddPlate(_addedPlate, _arrestor);

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged,
                    new List<Plate>() { _addedPlate }, null, this);
            }
        }

        public override void UndoExecute()
        {
            if (_applicationController.SelectedItems.Contains(_addedPlate))
            {
                _applicationController.RemoveSelectedItem(_addedPlate);
            }

            _applicationController.GetCurrentProject().Robot.BasePlate.RemovePlate(_addedPlate);

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PlateChanged,
                    null, new List<Plate>() { _addedPlate }, this);
            }
        }
    }
}
