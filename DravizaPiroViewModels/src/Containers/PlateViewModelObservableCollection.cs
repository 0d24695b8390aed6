/*
 * Holds one PlateViewModel per Plate and keeps the Plate list it was built from. InitPlates
 * empties both lists and rebuilds them from the given plates, and CleanUp empties both. The
 * selected plate view model is stored separately and is not checked against the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Draviza.Piro.ViewModels.ViewModels.DomainViewModels;
using Draviza.Piro.Domain;
using System.Collections.ObjectModel;

namespace Draviza.Piro.ViewModels.Containers
{
    public class PlateViewModelObservableCollection : ObservableCollection<PlateViewModel>
    {
        private PlateViewModel _selectedPlateViewModel;
        List<Plate> _plates = new List<Plate>();

        public void InitPlates(IEnumerable<Plate> plates)
        {
            _plates.Clear();
            this.Clear();
            // The plates are copied into _plates first, so the source sequence is enumerated only
            // once. Each Add then raises a collection-changed notification.
            _plates.AddRange(plates);
            foreach (Plate plate in _plates)
            {
                this.Add(new PlateViewModel(plate));
            }
        }

        public PlateViewModel SelectedPlateViewModel
        {
            get
            {
                return _selectedPlateViewModel;
            }
            set
            {
                _selectedPlateViewModel = value;
            }
        }

        public void CleanUp()
        {
            _plates.Clear();
            this.Clear();
        }

        [Obsolete]
        public void Init()
        {

        }


    }
}
