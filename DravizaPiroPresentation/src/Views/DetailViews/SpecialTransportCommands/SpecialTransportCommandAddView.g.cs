#pragma warning disable 1591

using System.Windows;

namespace Draviza.Piro.Presentation.Views.DetailViews.SpecialTransportCommands {
    
    
    /// <summary>
    /// SpecialTransportCommandAddView
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [global::System.ComponentModel.Composition.ExportAttribute(typeof(Draviza.Piro.ViewModels.Views.SpecialTransportCommands.ISpecialTransportCommandAddView))]
    public class SpecialTransportCommandAddView : System.Windows.Window, Draviza.Piro.ViewModels.Views.SpecialTransportCommands.ISpecialTransportCommandAddView, System.Waf.Applications.IView, System.Windows.Markup.IComponentConnector {
        
        private bool _contentLoaded;
        
        /// <summary>
        /// SpecialTransportCommandAddView
        /// </summary>
        public SpecialTransportCommandAddView() {
            this.InitializeComponent();
        }
        
        public bool? ShowDialog(object owner) {
            this.Owner = owner as Window;
            return base.ShowDialog();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Piro;component/views/detailviews/specialtransportcommands/specialtransportcommandaddview.xa" +
                    "ml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
        
        void Draviza.Piro.ViewModels.Views.SpecialTransportCommands.ISpecialTransportCommandAddView.Close() {
            Close();
        }
        
        object System.Waf.Applications.IView.DataContext {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

#pragma warning restore 1591
