/*
 * Base for sample import filters: subclasses supply the reader, name, type, image, dialog and
 * settings persistence, while Import applies the parsed samples to the project through an undoable
 * command.
 */
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.ImportFilters.UndoableCommands;

namespace Draviza.Piro.AppController.ImportFilters
{
	public abstract class SampleImportFilterBase : ISampleImportFilter
	{
		/// <summary>
		/// Private field of the application controller, which grants access to the project and functional areas.
		/// </summary>
		protected IApplicationController _applicationController;

		#region IImportFilter Members

		public abstract ISampleImportReader ImportReader
		{
			set;
			get;
		}

		public virtual string FilterShortcut
		{
			get { return ""; }
		}

		public abstract string FilterName
		{
			get;
		}

		public abstract ImportFilterType FilterType
		{
			get;
		}

		public abstract string ImageSource
		{
			get;
		}

		public abstract void ShowDialog(object owner);

		public abstract void SaveSettings();

		public abstract void LoadSettings();

		public virtual void Import(IEnumerable<SampleImport> sampleImports)
		{
			// Running the import as a command through the shared undo manager lets it be undone
			// through that manager.
			ImportSamplesUndoableCmd undoableCommand = new ImportSamplesUndoableCmd(sampleImports, _applicationController);
			// Suppresses the warning about too few reaction positions remaining for imports made
			// through this path.
			undoableCommand.ShouldShowNotEnoughReactionPositionsLeftWarningMessage = false;

			CUndoManager
				.GetInstance()
				.Execute(undoableCommand);
		}

		#endregion
	}
}
