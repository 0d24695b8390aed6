/*
 * Wraps each functional area in a view model once, at construction, and serves that fixed
 * read-only list. Only the area equal to the given selected area starts selected, so the list
 * comes ready to bind with its selection already set.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.DomainViewModels;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Turns functional areas into view models; the given selected area is marked selected.
    /// </summary>
    public class FunctionalAreaViewModelWrapper
    {
        private readonly ReadOnlyCollection<FunctionalAreaViewModel> _viewModels;

        public FunctionalAreaViewModelWrapper(ReadOnlyCollection<FunctionalArea> functionalAreas, FunctionalArea selectedFunctionalArea)
        {
            // ToList builds the wrappers once, so later reads return the same objects. If no area
            // equals the selected one, none is marked selected; if several equal it, each one is.
            _viewModels = functionalAreas.Select(area => new FunctionalAreaViewModel(area) { IsSelected = area == selectedFunctionalArea }).ToList().AsReadOnly();
        }

        public ReadOnlyCollection<FunctionalAreaViewModel> AsViewModelList
        {
            get { return _viewModels; }
        }
    }
}
