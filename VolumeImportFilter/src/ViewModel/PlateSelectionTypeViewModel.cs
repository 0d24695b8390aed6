/*
 * Shows a Plate in a selection list, or text from the import file when no plate is set. PlateName
 * picks between the plate's coordinate-and-name text and that stored text. Dispose drops the
 * wrapped plate.
 */
using System;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace VolumeImportFilter.ViewModel
{
	public class PlateSelectionTypeViewModel : Draviza.Piro.ViewModels.ViewModels.ViewModelBase, IDisposable
	{
		private bool _isDisposed;
		private string _plateFromImportFileText = string.Empty;

		public PlateSelectionTypeViewModel(Plate plate)
		{
			WrappedObject = plate;
		}

		public string PlateName
		{
			get
			{
				// With no plate wrapped, the import-file text is shown instead, which is empty
				// until it is assigned.
				if (WrappedObject == null)
					return _plateFromImportFileText;
				else
					return (WrappedObject as Plate).DisplayCoordinateAndName;
			}
		}

		public Plate Plate
		{
			get { return WrappedObject as Plate; }
			set { WrappedObject = value; }
		}

		public string PlateFromImportFileText
		{
			get { return _plateFromImportFileText; }
			set { _plateFromImportFileText = value; }
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isCalledExplicitely)
		{
			// This guard makes a repeated Dispose call do nothing.
			if (!_isDisposed)
			{
				if (isCalledExplicitely)
				{
					this.WrappedObject = null;
				}
				_isDisposed = true;
			}
		}
	}
}
