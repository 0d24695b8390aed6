/*
 * Code-behind for a modal window exported through MEF with NonShared creation, so each import gets
 * its own instance. Callers show it through ShowDialog(object) with an untyped owner.
 */
namespace Draviza.Piro.Presentation.Views.Gerneral
{
    using System.Windows;

    using Piro.ViewModels.Views;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Interaction logic for ServicePipettingHeadDatesView.xaml
    /// </summary>
    [Export(typeof(IServicePipettingHeadDatesView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ServicePipettingHeadDatesView : Window, IServicePipettingHeadDatesView
    {
        public ServicePipettingHeadDatesView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public void ShowDialog(object owner)
        {
            // Any owner that is not a Window becomes null, so the window opens unowned. The call
            // returns only when the window closes.
            this.Owner = owner as Window;
            this.ShowDialog();
        }
    }
}
