/*
 * Code-behind for the dialog that adds a special transport; it is exported through MEF as
 * non-shared, so each import gets a new window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Draviza.Piro.ViewModels.Views.SpecialTransportCommands;

namespace Draviza.Piro.Presentation.Views.DetailViews.SpecialTransportCommands
{
    /// <summary>
    /// The dialog that adds a special transport (the code-behind of SpecialTransportCommandAddView.g.cs).
    /// </summary>
    [Export(typeof(ISpecialTransportCommandAddView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SpecialTransportCommandAddView : Window, ISpecialTransportCommandAddView
    {
        public SpecialTransportCommandAddView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owner becomes null when owner is not a Window; the window is then shown modally and its
        /// DialogResult returned.
        /// </summary>
        public bool? ShowDialog(object owner)
        {
            this.Owner = owner as Window;
            return base.ShowDialog();
        }
    }
}
