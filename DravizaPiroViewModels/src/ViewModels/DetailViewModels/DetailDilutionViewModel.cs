/*
 * Dilution pane: adds the dilution ratio, edited as readable text, and the total usable volume to
 * the shared definition settings; both setters are validated under their own keys before the
 * update command runs.
 */
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The selected dilution: the settings common to dilutions and normalizations, the dilution
    /// ratio and the volume to make.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailDilutionViewModel : DetailDilutionBaseViewModel<DilutionDefinition, DilutionContent>
    {
        [ImportingConstructor]
        public DetailDilutionViewModel(IDetailDilutionView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        public string HumanReadableDilutionRatio
        {
            get { return Item.HumanReadableDilutionRatio; }
            // The validator key is "dilutionratio", not the property's name; a ratio text the
            // validator rejects is not applied.
            set { Update("dilutionratio", value, dilution => dilution.HumanReadableDilutionRatio = value); }
        }

        public int TotalUsableVolume
        {
            get { return Item.TotalUsableVolume; }
            set { Update("totalusablevolume", value, dilution => dilution.TotalUsableVolume = value); }
        }
    }
}
