/*
 * Decides which detail pane is shown. It takes the first item of the controller's selection, looks
 * up its pane view model type in _paneTypes, walking up base types when needed, and fetches that
 * pane from the MEF container. This runs once at construction and again on a selection change, a
 * change of current project or a replaced model. Since the panes are Shared parts, the same pane
 * instance comes back each time its type is chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Foundation;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StandardViewModels;
using Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StorageViewModels;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// Chooses the detail pane shown for the controller's selection: the pane of the first
    /// selected item. A change of the selection made by a pane in its own list (a reagent chosen
    /// in the list of reagents, ...) keeps that pane.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailViewModel : Model
    {
        /// <summary>
        /// The pane of each kind of item; a kind not listed takes the pane of its nearest base
        /// type.
        /// </summary>
        private static readonly Dictionary<Type, Type> _paneTypes = new Dictionary<Type, Type>
        {
            { typeof(Project), typeof(DetailProjectViewModel) },
            { typeof(Domain.Plates), typeof(DetailPlatesViewModel) },
            { typeof(Plate), typeof(DetailPlatesViewModel) },
            { typeof(TipArea), typeof(DetailTipsViewModel) },
            { typeof(TipPlate), typeof(DetailTipsViewModel) },
            { typeof(SampleArea), typeof(DetailSampleListViewModel) },
            { typeof(Sample), typeof(DetailSampleListViewModel) },
            { typeof(SampleGroup), typeof(DetailSampleGroupViewModel) },
            { typeof(ReagentsArea), typeof(DetailReagentsViewModel) },
            { typeof(Reagent), typeof(DetailReagentViewModel) },
            { typeof(DiluentArea), typeof(DetailDiluentsViewModel) },
            { typeof(Diluent), typeof(DetailDiluentViewModel) },
            { typeof(ReservedArea), typeof(DetailReservedViewModel) },
            { typeof(Reserved), typeof(DetailReservedViewModel) },
            { typeof(MixArea), typeof(DetailMixesViewModel) },
            { typeof(Mix), typeof(DetailMixViewModel) },
            { typeof(ReactionArea), typeof(DetailReactionAreaViewModel) },
            { typeof(ReactionDefinition), typeof(DetailReactionViewModel) },
            { typeof(ReactionContent), typeof(DetailReactionViewModel) },
            { typeof(StandardArea), typeof(DetailStandardAreaViewModel) },
            { typeof(StandardDefinition), typeof(DetailStandardViewModel) },
            { typeof(StandardContent), typeof(DetailStandardViewModel) },
            { typeof(StandardGroup), typeof(DetailStandardGroupViewModel) },
            { typeof(DilutionArea), typeof(DetailDilutionAreaViewModel) },
            { typeof(DilutionDefinition), typeof(DetailDilutionViewModel) },
            { typeof(DilutionContent), typeof(DetailDilutionViewModel) },
            { typeof(NormalizationArea), typeof(DetailNormalizationAreaViewModel) },
            { typeof(NormalizationDefinition), typeof(DetailNormalizationViewModel) },
            { typeof(NormalizationContent), typeof(DetailNormalizationViewModel) },
            { typeof(StorageArea), typeof(DetailStorageAreaViewModel) },
            { typeof(StorageDefinition), typeof(DetailStorageViewModel) },
            { typeof(StorageContent), typeof(DetailStorageViewModel) },
            { typeof(FluidTransportsList), typeof(DetailTransportsListViewModel) }
        };

        private readonly IApplicationController _applicationController;
        /// <summary>
        /// Used to resolve pane types that are known only at run time from the type map.
        /// </summary>
        private readonly CompositionContainer _container;
        private ViewModel _activeDetail;

        [ImportingConstructor]
        public DetailViewModel(IApplicationController applicationController, CompositionContainer container)
        {
            _applicationController = applicationController;
            _container = container;
            _applicationController.NotifyDataChangedEvent += ApplicationControllerNotifyDataChangedEvent;
            // Runs after subscribing, so a selection that already exists is shown at once.
            ShowPaneForSelection();
        }

        /// <summary>
        /// The view model of the pane shown (its View is the pane's view); null while nothing is
        /// selected.
        /// </summary>
        public ViewModel ActiveDetail
        {
            get { return _activeDetail; }
            private set
            {
                // A new item with the same pane returns the same shared instance, so no change is
                // raised and the view keeps showing that pane.
                if (_activeDetail != value)
                {
                    _activeDetail = value;
                    RaisePropertyChanged("ActiveDetail");
                }
            }
        }

        private void ApplicationControllerNotifyDataChangedEvent(object sender, DataChangedEventArgs e)
        {
            // Other events, including any raised by a DetailPaneViewModel, leave the current pane
            // in place.
            if ((e.EventName == DataChangedEvents.SelectionChanged || e.EventName == DataChangedEvents.CurrentProjectChanged ||
                 (e.EventName == DataChangedEvents.Application && e.Hint == DataChangedHint.ModelReplaced)) &&
                !(sender is DetailPaneViewModel))
            {
                ShowPaneForSelection();
            }
        }

        private void ShowPaneForSelection()
        {
            // Only the first selected item counts; with an empty selection the pane becomes null.
            ModelBase item = _applicationController.SelectedItems.FirstOrDefault();
            Type type = item == null ? null : item.GetType();
            // Example: a type with no entry of its own that derives from Plate climbs to Plate and
            // gets DetailPlatesViewModel. A type with no mapped ancestor climbs past object to
            // null, and no pane is shown.
            while (type != null && !_paneTypes.ContainsKey(type))
            {
                type = type.BaseType;
            }
            // Single throws unless exactly one export of the pane type is in the container.
            ActiveDetail = type == null ? null : (ViewModel)_container.GetExports(_paneTypes[type], null, null).Single().Value;
        }
    }
}
