/*
 * Contract for adding a special transport to the manual transport list or saving edits to one,
 * with CanAdd and CanSave flags and a settable selected transport view model.
 */
using System;

namespace Draviza.Piro.ViewModels.ViewModels.ManualTransports
{
	public interface ISpecialTransportAddAction 
	{
		void AddToManualTransportList(DetailTransportsListItemViewModel selectedTransportViewModel);
		void SaveModifiedValues(DetailTransportsListItemViewModel selectedTransportViewModel);
		Boolean CanAdd
		{
			get;
		}
		Boolean CanSave
		{
			get;
		}
		DetailTransportsListItemViewModel SelectedFluidTransportViewModel
		{
			get;
			set;
		}
	}
}
