#pragma warning disable 1591

namespace Draviza.Piro.Presentation.Views.DetailViews {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using Draviza.Piro.UIUtils.WPF;
    
    
    /// <summary>
    /// DetailPlatesView
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.Composition.ExportAttribute(typeof(Draviza.Piro.ViewModels.Views.IDetailPlatesView))]
    public class DetailPlatesView : System.Windows.Controls.UserControl, Draviza.Piro.ViewModels.Views.IDetailPlatesView, System.Waf.Applications.IView, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.Grid grdPlates;
        
        internal Draviza.Piro.UIUtils.WPF.ExtendedDataGrid platesDataGrid;
        
        private bool _contentLoaded;
        
        public DetailPlatesView() {
            this.InitializeComponent();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Piro;component/views/detailviews/detailplatesview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\DetailViews\DetailPlatesView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.grdPlates = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.platesDataGrid = ((Draviza.Piro.UIUtils.WPF.ExtendedDataGrid)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        object System.Waf.Applications.IView.DataContext {
            get {
                return this.DataContext;
            }
            set {
                this.DataContext = value;
            }
        }
    }
}

#pragma warning restore 1591
