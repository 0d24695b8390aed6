/*
 * Shows the selected standard group in the detail pane, reusing the standard definition pane logic
 * with StandardGroup as its item type; MEF shares a single instance.
 */
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StandardViewModels
{
    /// <summary>
    /// The selected standard group: its name and its contents.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DetailStandardGroupViewModel : DetailStandardDefinitionViewModel<StandardGroup>
    {
        /// <summary>
        /// MEF supplies the group view and the application controller.
        /// </summary>
        [ImportingConstructor]
        public DetailStandardGroupViewModel(IDetailStandardGroupView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
        }
    }
}
