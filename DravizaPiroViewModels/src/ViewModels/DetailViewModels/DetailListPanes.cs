/*
 * Concrete list panes, one per kind of project item, each made by handing the base list pane a
 * loader that picks its items from the current project. The base calls the loader on every
 * refresh, so a pane follows a new or changed project. Each is a shared export, so the container
 * gives out one instance per pane.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    // The panes that list the items of one kind of the project; a row of a content shows the
    // volume in its well.

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailPlatesViewModel : DetailListViewModel
    {
        /// <summary>
        /// Lists every plate on the robot's base plate, tip plates included.
        /// </summary>
        [ImportingConstructor]
        public DetailPlatesViewModel(IDetailPlatesView view, IApplicationController applicationController)
            : base(view, applicationController, project => project.Robot.BasePlate.Plates) { }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailTipsViewModel : DetailListViewModel
    {
        /// <summary>
        /// Only the tip plates, filtered by type from the same base plate list.
        /// </summary>
        [ImportingConstructor]
        public DetailTipsViewModel(IDetailTipsView view, IApplicationController applicationController)
            : base(view, applicationController, project => project.Robot.BasePlate.Plates.OfType<TipPlate>()) { }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailReagentsViewModel : DetailListViewModel
    {
        /// <summary>
        /// The reagent contents, not the area's groups; empty when the project has no reagents
        /// area.
        /// </summary>
        [ImportingConstructor]
        public DetailReagentsViewModel(IDetailReagentsView view, IApplicationController applicationController)
            : base(view, applicationController, ContentsOf<ReagentsArea>) { }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailDiluentsViewModel : DetailListViewModel
    {
        /// <summary>
        /// Diluents come from the diluent area's contents, the same area the dilution pane draws
        /// its diluent choices from.
        /// </summary>
        [ImportingConstructor]
        public DetailDiluentsViewModel(IDetailDiluentsView view, IApplicationController applicationController)
            : base(view, applicationController, ContentsOf<DiluentArea>) { }
    }

    /// <summary>
    /// The reserved wells; their names are changed in the list.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailReservedViewModel : DetailListViewModel
    {
        /// <summary>
        /// Rows here may be renamed: the row's Name setter accepts only a Reserved item and throws
        /// for any other kind.
        /// </summary>
        [ImportingConstructor]
        public DetailReservedViewModel(IDetailReservedView view, IApplicationController applicationController)
            : base(view, applicationController, ContentsOf<ReservedArea>) { }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailMixesViewModel : DetailListViewModel
    {
        /// <summary>
        /// The mixes, taken as contents of the mix area.
        /// </summary>
        [ImportingConstructor]
        public DetailMixesViewModel(IDetailMixesView view, IApplicationController applicationController)
            : base(view, applicationController, ContentsOf<MixArea>) { }
    }

    /// <summary>
    /// The standards and standard groups.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailStandardAreaViewModel : DetailListViewModel
    {
        /// <summary>
        /// GroupsOf lists the area's position groups, so this and the next three panes show
        /// definitions rather than well contents.
        /// </summary>
        [ImportingConstructor]
        public DetailStandardAreaViewModel(IDetailStandardAreaView view, IApplicationController applicationController)
            : base(view, applicationController, GroupsOf<StandardArea>) { }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailDilutionAreaViewModel : DetailListViewModel
    {
        [ImportingConstructor]
        public DetailDilutionAreaViewModel(IDetailDilutionAreaView view, IApplicationController applicationController)
            : base(view, applicationController, GroupsOf<DilutionArea>) { }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailNormalizationAreaViewModel : DetailListViewModel
    {
        [ImportingConstructor]
        public DetailNormalizationAreaViewModel(IDetailNormalizationAreaView view, IApplicationController applicationController)
            : base(view, applicationController, GroupsOf<NormalizationArea>) { }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailStorageAreaViewModel : DetailListViewModel
    {
        /// <summary>
        /// Empty when the project has no storage area, as with every pane built on ContentsOf or
        /// GroupsOf.
        /// </summary>
        [ImportingConstructor]
        public DetailStorageAreaViewModel(IDetailStorageAreaView view, IApplicationController applicationController)
            : base(view, applicationController, GroupsOf<StorageArea>) { }
    }
}
