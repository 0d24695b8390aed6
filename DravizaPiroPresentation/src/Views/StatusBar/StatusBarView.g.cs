#pragma warning disable 1591

namespace Draviza.Piro.Presentation.Views.StatusBar {
    
    
    /// <summary>
    /// StatusBarView
    /// </summary>
    [global::System.ComponentModel.Composition.ExportAttribute(typeof(Draviza.Piro.ViewModels.Views.IStatusBarView))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class StatusBarView : System.Windows.Controls.UserControl, Draviza.Piro.ViewModels.Views.IStatusBarView, System.Waf.Applications.IView, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.Primitives.StatusBar sbrStatus;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// StatusBarView
        /// </summary>
        public StatusBarView() {
            this.InitializeComponent();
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
            System.Uri resourceLocater = new System.Uri("/Piro;component/views/statusbar/statusbarview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.sbrStatus = ((System.Windows.Controls.Primitives.StatusBar)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        object System.Waf.Applications.IView.DataContext {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

#pragma warning restore 1591
