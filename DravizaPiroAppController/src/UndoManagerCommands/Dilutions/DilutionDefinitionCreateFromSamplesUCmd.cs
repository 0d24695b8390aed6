/*
 * Undoable command that turns a list of samples into a dilution definition. Execute stores the
 * current selection and checks that the project has a dilution area. It then creates a sample
 * group at the samples' positions and builds the definition from that group through a nested
 * command. Both nested commands are recorded in a collection, which undo and redo replay.
 * Data-changed notifications are sent only when ShouldNotify is set, and subclasses can override
 * the area lookup and the definition step.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
	public class DilutionDefinitionCreateFromSamplesUCmd : CUndoableCommand
	{
	    protected IApplicationController _applicationController;
	    /// <summary>
	    /// A copy taken with ToList, so later changes to the caller's sequence do not affect this
	    /// command.
	    /// </summary>
	    protected List<Sample> _sourceSamples;

        // Ergebnisse
        protected SampleGroup _addedSampleGroup;
        /// <summary>
        /// Null until Execute has run; exposed through CreatedDefinition.
        /// </summary>
        protected DilutionBase _addedDefinition;

        private SelectedElementsHelper _selHelper;

		/// <summary>
		/// Holds the nested commands in execution order; undo and redo are delegated to it.
		/// </summary>
		protected CUndoableCommandCollection _cmdCollection = new CUndoableCommandCollection();

	    public DilutionDefinitionCreateFromSamplesUCmd(IApplicationController appCtrl, IEnumerable<Sample> sourceSamples)
	    {
	        _applicationController = appCtrl;
            // Liste erzeugen, falls eine IEnunmerable downcast übergeben wurde.
	        _sourceSamples = sourceSamples.ToList();
            _selHelper = new SelectedElementsHelper(appCtrl);
	    }

        public override void Execute()
        {
            DoExecute();
        }

        protected virtual void DoExecute()
        {
            _selHelper.StoreSelectedElements();

            // Checked before anything is created, so a missing area throws with the project
            // unchanged; only the selection snapshot has been taken.
            ContentArea area = FindFunctionalArea();
            if (area == null)
            {
                throw new FunctionalAreaNotFoundException("Area does not exist!");
            }

            // Calculations to determine the suitable dilutions.
            List<Position> sourcePositions = new List<Position>();
            foreach (Sample sourceSample in _sourceSamples)
            {
                // Every source sample needs a Well with a Position, otherwise this throws partway
                // through the loop.
                var position = sourceSample.Well.Position;
                sourcePositions.Add(position);
            }

            //1. Create a Samplegroup without SampleType (adds to project too)
            {
                var cmdSamplegroupAdd = new SampleGroupAddCommand(sourcePositions, false);
                cmdSamplegroupAdd.Execute();
                _cmdCollection.AddCommand(cmdSamplegroupAdd);
                // Read after Execute, because the group exists only once the add command has run.
                _addedSampleGroup = cmdSamplegroupAdd.AddedSampleGroup;

                //2. Create a  dilution definition from samplegroup
                CreateTheDefinitionFromSampleGroup();

                if (ShouldNotify)
                {
                    _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                                                             DataChangedHint.NormalizationAdded,
                                                             new List<object> {_addedDefinition}, null, this);
                }
            }
        }

        protected virtual void CreateTheDefinitionFromSampleGroup()
        {
            var cmd = new DilutionDefinitionCreateFromSampleGroupUCmd(_applicationController, _addedSampleGroup);
            // The nested command is silenced, so only this command sends the NormalizationAdded
            // notification.
            cmd.ShouldNotify = false;
            cmd.Execute();
            _cmdCollection.AddCommand(cmd);
            _addedDefinition = cmd.CreatedDefinition;
        }

        protected virtual ContentArea FindFunctionalArea()
        {
            return _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
        }

		public override void UndoExecute()
		{
			_cmdCollection.UndoExecute();

			// Puts back the selection captured in DoExecute after the nested commands have been
			// undone.
			_selHelper.RestoreSelectedElements();
            if (ShouldNotify)
            {
                this._applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.NormalizationDeleted, null, new List<object> { this._addedDefinition }, this);
            }
		}

		/// <summary>
		/// Replays the nested commands without taking a new selection snapshot.
		/// </summary>
		public override void RedoExecute()
		{
			_cmdCollection.RedoExecute();

            if(ShouldNotify)
            {
            _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                                                     DataChangedHint.NormalizationAdded, new List<object> {_addedDefinition},  null, this);
            }
		}

	    /// <summary>
	    /// Null before Execute, and also when the nested command produced no definition.
	    /// </summary>
	    public DilutionBase CreatedDefinition
	    {
	        get { return _addedDefinition; }
	    }
    }
}
