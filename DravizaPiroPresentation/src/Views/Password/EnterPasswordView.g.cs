#pragma warning disable 1591

using System.Windows;

namespace Draviza.Piro.Presentation.Views.Password {
    
    
    /// <summary>
    /// EnterPasswordView
    /// </summary>
    [global::System.ComponentModel.Composition.ExportAttribute(typeof(Draviza.Piro.ViewModels.Views.Password.IEnterPasswordView))]
    [global::System.ComponentModel.Composition.PartCreationPolicyAttribute(global::System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class EnterPasswordView : System.Windows.Window, Draviza.Piro.ViewModels.Views.Password.IEnterPasswordView, System.Waf.Applications.IView, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.PasswordBox passwordBox;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// EnterPasswordView
        /// </summary>
        public EnterPasswordView() {
            this.InitializeComponent();
        }
        
        public bool? ShowDialog(object owner) {
            this.Owner = owner as Window;
            return base.ShowDialog();
        }
        
        private void CancelButtonOnClick(object sender, RoutedEventArgs e) {
            this.passwordBox.Password = string.Empty;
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
            System.Uri resourceLocater = new System.Uri("/Piro;component/views/password/enterpasswordview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.passwordBox = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 2:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CancelButtonOnClick);
            return;
            }
            this._contentLoaded = true;
        }
        
        void Draviza.Piro.ViewModels.Views.Password.IEnterPasswordView.Close() {
            Close();
        }
        
        object System.Waf.Applications.IView.DataContext {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

#pragma warning restore 1591
