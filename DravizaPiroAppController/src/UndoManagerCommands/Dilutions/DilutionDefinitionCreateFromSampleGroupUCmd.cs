/*
 * Undoable command that creates a dilution definition for a sample group and adds it to a
 * functional area. Execute checks that the area exists, then builds the definition and copies the
 * plate orientation and first diluent into it. It adds the definition to the area and gives it a
 * unique numbered name. Undo and Redo remove and re-add the same instance. Subclasses can change
 * the definition type, its name text and the target area through the three virtual hooks.
 */
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using System;
using Draviza.Piro.Domain.Exceptions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
    public class DilutionDefinitionCreateFromSampleGroupUCmd : CUndoableCommand
    {
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "DilutionDefinitionCreateFromSampleGroupCmd");
        protected IApplicationController _applicationController;
        protected DilutionBase _createdDefinition;
        protected SampleGroup _sampleGroup;

        public DilutionDefinitionCreateFromSampleGroupUCmd(IApplicationController appCtrl, SampleGroup sampleGroup)
        {
            _applicationController = appCtrl;
            _sampleGroup = sampleGroup;
        }

        public override void Execute()
        {
            DoExecute();
        }

        protected virtual void DoExecute()
        {
            // Every step below needs the area, so a missing area stops the command with an
            // exception before anything is created.
            ContentArea functionalArea = FindFunctionalArea();
            if (functionalArea == null)
                throw new FunctionalAreaNotFoundException("Area does not exist!");

            _createdDefinition = CreatedNewDefinition();

            // The orientation is copied only from the plate of the first position; an empty group
            // keeps the defaults of the new definition.
            if (_sampleGroup.Positions.Count > 0)
            {
                _createdDefinition.Orientation = _sampleGroup.Positions[0].Plate.PlateOrientation;
                _createdDefinition.HorizontalOrientation = _sampleGroup.Positions[0].Plate.HorizontalDirection;
                _createdDefinition.VerticalOrientation = _sampleGroup.Positions[0].Plate.VerticalDirection;
            }

            DiluentArea diluentArea = _applicationController.GetCurrentProject().FindFunctionalArea<DiluentArea>();
            // Only the first entry of the diluent area is used, and the "as" cast leaves Diluent
            // null if that entry is not a Diluent.
            if (diluentArea != null && diluentArea.ContentList.Count > 0)
            {
                Diluent diluent = diluentArea.ContentList[0] as Diluent;
                _createdDefinition.Diluent = diluent;

            }

            // The definition is added before naming because the name counter starts from its index
            // in the area's PositionGroups.
            functionalArea.AddPositionGroup(_createdDefinition);
            _createdDefinition.IsManualOrientation = true;

            int index = functionalArea.PositionGroups.IndexOf(_createdDefinition);
            string newName = string.Empty;
            // Example: if the definition sits at index 2, the first candidate is "<group> -
            // Dilution 3". If a group with that name already exists, "<group> - Dilution 4" is
            // tried next, and so on.
            do
            {
                index++;
                newName = _sampleGroup.DisplayName + " - " + GetNameOfDefinition() + " " + index;

            }

            // The Select yields newName for any group with a matching DisplayName, and null when
            // there is none. Once index passes 10000 the loop ends and the last candidate is used
            // even if it is taken.
            while (functionalArea.PositionGroups.Where(dilutionBase => dilutionBase.DisplayName == newName).Select(dilutionBase => newName).FirstOrDefault() != null
                && index <= 10000);

            _createdDefinition.DisplayName = newName;

        }

        protected virtual string GetNameOfDefinition()
        {
            return _moduleTexts.GetText("Dilution", "Dilution");
        }

        protected virtual DilutionBase CreatedNewDefinition()
        {
            return new DilutionDefinition(_sampleGroup);
        }

        protected virtual ContentArea FindFunctionalArea()
        {
            return _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
        }

        #region CUndoableCommand Members

        /// <summary>
        /// Undo and Redo work on the instance stored by Execute, so the name and settings it
        /// received are kept. Both throw if the area no longer exists.
        /// </summary>
        public override void UndoExecute()
        {
            ContentArea functionalArea = FindFunctionalArea();
            if (functionalArea == null)
                throw new FunctionalAreaNotFoundException("Area does not exist!");

            functionalArea.RemovePositionGroup(_createdDefinition);
        }

        public override void RedoExecute()
        {
            ContentArea functionalArea = FindFunctionalArea();
            if (functionalArea == null)
                throw new FunctionalAreaNotFoundException("Area does not exist!");

            functionalArea.AddPositionGroup(_createdDefinition);
        }

        #endregion

        public DilutionBase CreatedDefinition
        {
            get { return _createdDefinition; }
        }
    }
}
