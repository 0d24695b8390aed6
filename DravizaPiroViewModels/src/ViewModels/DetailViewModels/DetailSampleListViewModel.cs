/*
 * Fills the sample list pane from the contents of the project's sample area and makes every row a
 * sample row. An optional filter, held only in this pane, drops samples whose well position
 * belongs to no sample group. The filter is applied in LoadItems, and the setter calls Refresh
 * straight after changing it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The samples of the project, with the volume in their wells; the samples in no sample group
    /// may be hidden. Rows selected here are selected in the controller
    /// (SelectionChangedApplicationCommand).
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailSampleListViewModel : DetailListViewModel
    {
        private bool _shouldHideUngroupedSamples;

        [ImportingConstructor]
        public DetailSampleListViewModel(IDetailSampleListView view, IApplicationController applicationController)
            : base(view, applicationController, ContentsOf<SampleArea>)
        {
        }

        public IEnumerable<DetailSampleListItemViewModel> SampleList
        {
            // Only rows of the sample row type pass, which is the type CreateItem builds.
            get { return Items.OfType<DetailSampleListItemViewModel>(); }
        }

        public bool ShouldHideUngroupedSamples
        {
            get { return _shouldHideUngroupedSamples; }
            set
            {
                _shouldHideUngroupedSamples = value;
                Refresh();
            }
        }

        protected override IEnumerable<ModelBase> LoadItems()
        {
            // A sample counts as grouped when any position group of its well's position is a
            // SampleGroup; a position whose groups include none of that type is dropped while
            // hiding is on.
            return base.LoadItems().Where(sample => !_shouldHideUngroupedSamples ||
                                                             ((Content)sample).Well.Position.PositionGroups.OfType<SampleGroup>().Any());
        }

        protected override DetailListItemViewModel CreateItem(ModelBase model)
        {
            return new DetailSampleListItemViewModel(model, _applicationController);
        }
    }

    /// <summary>
    /// A row of the sample list.
    /// </summary>
    public class DetailSampleListItemViewModel : DetailListItemViewModel
    {
        public DetailSampleListItemViewModel(ModelBase sample, IApplicationController applicationController)
            : base(sample, applicationController)
        {
        }

        public Sample Sample
        {
            // Null when the wrapped model is not a Sample, since as is used rather than a cast.
            get { return _wrappedObject as Sample; }
        }
    }
}
