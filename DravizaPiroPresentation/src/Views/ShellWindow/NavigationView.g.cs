#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Draviza.Piro.Presentation.Views.ShellWindow {
    
    
    /// <summary>
    /// NavigationView
    /// </summary>
    [global::System.ComponentModel.Composition.ExportAttribute(typeof(Draviza.Piro.ViewModels.Views.INavigationView))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class NavigationView : System.Windows.Controls.UserControl, Draviza.Piro.ViewModels.Views.INavigationView, System.Waf.Applications.IView, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        private Draviza.Piro.ViewModels.ViewModels.NavigationViewModel _viewModel;
        
        internal System.Windows.Controls.Grid grdNavigationView;
        
        internal System.Windows.Controls.TreeView tvNavigation;
        
        internal System.Windows.Controls.ContextMenu navigationContextMenu;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// NavigationView
        /// </summary>
        public NavigationView() {
            this.InitializeComponent();
        }
        
        private void NavigationView_NotifyDataChangedEvent(object sender, Draviza.Piro.AppController.DataChangedEventArgs e) {
        }
        
        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                
                if (item != null) {
                    if (item.IsExpanded && item.IsSelected) {
                        item.IsExpanded = false;
                    } else {
                        item.IsExpanded = true;
                    }
                    
                    tvNavigation.Focus();
                    item.IsSelected = true;
                    e.Handled = true;
                }
            } catch (Exception ex) {
                var container = Piro.Domain.ApplicationContext.Context().CompositionContainer;
                Piro.AppController.Interfaces.IApplicationController controller = container.GetExportedValue<Piro.AppController.Interfaces.IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                
                if (item != null) {
                    item.IsSelected = true;
                    e.Handled = true;
                }
            } catch (Exception ex) {
                var container = Piro.Domain.ApplicationContext.Context().CompositionContainer;
                Piro.AppController.Interfaces.IApplicationController controller = container.GetExportedValue<Piro.AppController.Interfaces.IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source) {
            while (source != null && source.GetType() != typeof(T)) {
                source = VisualTreeHelper.GetParent(source);
            }
            
            return source;
        }
        
        /// <summary>
        /// Zeile in welcher sich der Benutzer letztendlich selektiert hat in TreeView in den sichtbaren Bereich holen
        /// </summary>
        public void TreeViewRowSelectedBringIntoView(object sender, RoutedEventArgs args) {
            try {
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(args.OriginalSource as DependencyObject) as TreeViewItem;

                item.BringIntoView();
            } catch (Exception ex) {
                var container = Piro.Domain.ApplicationContext.Context().CompositionContainer;
                Piro.AppController.Interfaces.IApplicationController controller = container.GetExportedValue<Piro.AppController.Interfaces.IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        
        /// <summary>
        /// NavigationView-ViewModel
        /// </summary>
        public Draviza.Piro.ViewModels.ViewModels.NavigationViewModel ViewModel {
            get {
                return this._viewModel;
            }
            set {
                this._viewModel = value;
            }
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
            System.Uri resourceLocater = new System.Uri("/Piro;component/views/shellwindow/navigationview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.grdNavigationView = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.tvNavigation = ((System.Windows.Controls.TreeView)(target));
            return;
            case 4:
            this.navigationContextMenu = ((System.Windows.Controls.ContextMenu)(target));
            return;
            }
            this._contentLoaded = true;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 3:
            System.Windows.EventSetter _Setter2 = new System.Windows.EventSetter();
            _Setter2.Event = UIElement.PreviewMouseLeftButtonDownEvent;
            _Setter2.Handler = new MouseButtonEventHandler(TreeViewItem_PreviewMouseLeftButtonDown);
            ((System.Windows.Style)(target)).Setters.Add(_Setter2);
            System.Windows.EventSetter _Setter3 = new System.Windows.EventSetter();
            _Setter3.Event = UIElement.PreviewMouseRightButtonDownEvent;
            _Setter3.Handler = new MouseButtonEventHandler(TreeViewItem_PreviewMouseRightButtonDown);
            ((System.Windows.Style)(target)).Setters.Add(_Setter3);
            break;
            }
        }
        
        object System.Waf.Applications.IView.DataContext {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

#pragma warning restore 1591
