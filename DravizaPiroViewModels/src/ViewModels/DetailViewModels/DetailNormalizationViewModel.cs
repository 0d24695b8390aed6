/*
 * Exposes the normalization settings of the selected item to the detail view, one property per
 * setting. Each getter reads Item on every call, and each setter hands the base Update a lambda
 * that writes the new value onto the normalization, so no field here keeps its own copy of a
 * setting.
 */
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The selected normalization: the settings common to dilutions and normalizations, the
    /// concentration to reach (the lowest of the samples or a target) and the volumes.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailNormalizationViewModel : DetailDilutionBaseViewModel<NormalizationDefinition, NormalizationContent>
    {
        /// <summary>
        /// Exported as shared, so one instance serves every normalization that gets selected and
        /// must hold no per-item state.
        /// </summary>
        [ImportingConstructor]
        public DetailNormalizationViewModel(IDetailNormalizationView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }

        public NormalizationType NormalizationType
        {
            get { return Item.NormalizationType; }
            // Every setter passes null as the first argument and the incoming value as the second;
            // the lambda captures value and writes it only when Update invokes it.
            set { Update(null, value, normalization => normalization.NormalizationType = value); }
        }

        public double TargetConcentration
        {
            get { return Item.TargetConcentration; }
            set { Update(null, value, normalization => normalization.TargetConcentration = value); }
        }

        public int MinimumSampleVolume
        {
            get { return Item.MinimumSampleVolume; }
            set { Update(null, value, normalization => normalization.MinimumSampleVolume = value); }
        }

        public int MinimumUsableVolume
        {
            get { return Item.MinimumUsableVolume; }
            set { Update(null, value, normalization => normalization.MinimumUsableVolume = value); }
        }

        public bool ShouldIncludeDeadVolume
        {
            get { return Item.ShouldIncludeDeadVolume; }
            set { Update(null, value, normalization => normalization.ShouldIncludeDeadVolume = value); }
        }
    }
}
