/*
 * Each interface here is empty and derives from IView, so it offers only what IView offers. A view
 * model can hold its own pane's view through the specific interface without depending on the
 * concrete view class.
 */
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    // The views of the detail panes (part 010 exports one of each). Each pane's view model sets
    // itself as its view's data context.

    public interface IDetailProjectView : IView { }

    public interface IDetailPlatesView : IView { }

    public interface IDetailSampleListView : IView { }

    public interface IDetailSampleGroupView : IView { }

    public interface IDetailReagentsView : IView { }

    public interface IDetailReagentView : IView { }

    /// <summary>
    /// Most panes come in pairs: one view for an area or list and one for a single item in it, such
    /// as Diluents and Diluent, or Mixes and Mix.
    /// </summary>
    public interface IDetailDiluentsView : IView { }

    public interface IDetailDiluentView : IView { }

    public interface IDetailReservedView : IView { }

    public interface IDetailMixesView : IView { }

    public interface IDetailMixView : IView { }

    public interface IDetailReactionAreaView : IView { }

    public interface IDetailReactionView : IView { }

    public interface IDetailStandardAreaView : IView { }

    public interface IDetailStandardGroupView : IView { }

    public interface IDetailStandardView : IView { }

    public interface IDetailDilutionAreaView : IView { }

    public interface IDetailDilutionView : IView { }

    public interface IDetailNormalizationAreaView : IView { }

    public interface IDetailNormalizationView : IView { }

    public interface IDetailStorageAreaView : IView { }

    public interface IDetailStorageView : IView { }

    public interface IDetailTipsView : IView { }
}
