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
    using Draviza.Piro.Domain;
    using Draviza.Piro.UIUtils.WPF;
    
    
    /// <summary>
    /// DetailNormalizationAreaView
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.Composition.ExportAttribute(typeof(Draviza.Piro.ViewModels.Views.IDetailNormalizationAreaView))]
    public class DetailNormalizationAreaView : System.Windows.Controls.UserControl, Draviza.Piro.ViewModels.Views.IDetailNormalizationAreaView, System.Waf.Applications.IView, System.Windows.Markup.IComponentConnector {
        
        internal Draviza.Piro.UIUtils.WPF.ExtendedDataGrid grdPositions;
        
        private bool _contentLoaded;
        
        public DetailNormalizationAreaView() {
            this.InitializeComponent();
        }

        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                DataGridRow row = args.OriginalSource as DataGridRow;
                row.BringIntoView();
            }
            catch (Exception ex)
            {
                var container = ApplicationContext.Context().CompositionContainer;
                var appController = container.GetExportedValue<Draviza.Piro.AppController.Interfaces.IApplicationController>();
                appController.ShowErrorMessageDialog(ex.Message, ex);
            }
        } 
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Piro;component/views/detailviews/detailnormalizationareaview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\DetailViews\DetailNormalizationAreaView.xaml"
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
            this.grdPositions = ((Draviza.Piro.UIUtils.WPF.ExtendedDataGrid)(target));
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
