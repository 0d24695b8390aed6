using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The selected diluent and its alternative wells. A diluent's own properties are not changed
    /// here (there is no undoable update of them).
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailDiluentViewModel : DetailContentViewModel<Diluent>
    {
        [ImportingConstructor]
        public DetailDiluentViewModel(IDetailDiluentView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        public string Name
        {
            get { return Item.DisplayName; }
        }

        public bool ShouldCarryOverFluidToAlternativeWells
        {
            get { return Item.ShouldCarryOverFluidToAlternativeWells; }
        }
    }
}
