/*
 * Code-behind for a user control that is exported through MEF under its view interface. With
 * NonShared creation, each import gets a new instance, and the constructor only builds the
 * XAML-defined content.
 */
namespace Draviza.Piro.Presentation.Views.DetailViews.SpecialTransportCommands
{
    using System.ComponentModel.Composition;
    using System.Waf.Applications;
    using System.Windows;
    using System.Windows.Controls;

    using Piro.ViewModels.Views.SpecialTransportCommands;

    /// <summary>
    /// View class for SpecialTransportCommands
    /// </summary>
    [Export(typeof(ISpecialTransportCommandResetReactionContentView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SpecialTransportCommandResetReactionContentView : UserControl, ISpecialTransportCommandResetReactionContentView
    {
        /// <summary>
        /// a contructor
        /// </summary>
        public SpecialTransportCommandResetReactionContentView()
        {
            this.InitializeComponent();
        }
    }
}
