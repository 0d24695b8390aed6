#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Draviza.Piro.Presentation.Views.DetailViews {
    
    
    /// <summary>
    /// DetailSampleGroupView
    /// </summary>
    [global::System.ComponentModel.Composition.ExportAttribute(typeof(Draviza.Piro.ViewModels.Views.IDetailSampleGroupView))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class DetailSampleGroupView : System.Windows.Controls.UserControl, Draviza.Piro.ViewModels.Views.IDetailSampleGroupView, System.Waf.Applications.IView, System.Windows.Markup.IComponentConnector {
        
        
        internal Draviza.Piro.Presentation.Views.DetailViews.DetailSampleGroupView Canvas;
        
        internal System.Windows.Controls.RowDefinition GridRow1;
        
        internal System.Windows.Controls.RowDefinition GridRow3;
        
        internal System.Windows.Controls.Label lblGroupName;
        
        internal System.Windows.Controls.TextBox tbxGroupName;
        
        internal System.Windows.Controls.Label lblViscosity;
        
        internal System.Windows.Controls.ComboBox cbViscosity;
        
        internal System.Windows.Controls.Label lblChangeTips;
        
        internal System.Windows.Controls.CheckBox chkDoChangeTips;
        
        internal Draviza.Piro.UIUtils.WPF.ExtendedDataGrid sampleDataGrid;
        
        internal System.Windows.Controls.Button ButtonRemoveFromSamplegroup;
        
        internal System.Windows.Controls.Label lblPositionsinGroup;
        
        internal System.Windows.Controls.Label lblPositionCount;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// DetailSampleGroupView
        /// </summary>
        public DetailSampleGroupView() {
            this.InitializeComponent();
        }
        
        private void GroupNameTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            try {
                TextBox textBox = sender as TextBox;
                Piro.ViewModels.ViewModels.DetailSampleGroupViewModel viewModel = this.DataContext as Piro.ViewModels.ViewModels.DetailSampleGroupViewModel;
                if (e.Key == System.Windows.Input.Key.Return) {
                    viewModel.Name = textBox.Text;
                    textBox.SelectionStart = textBox.Text.Length;
                    e.Handled = true;
                }
            } catch (Exception ex) {
                var container = Piro.Domain.ApplicationContext.Context().CompositionContainer;
                Piro.AppController.Interfaces.IApplicationController controller = container.GetExportedValue<Piro.AppController.Interfaces.IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {
                DataGridCell cell = sender as DataGridCell;
                if (!cell.IsEditing) {
                    if (!cell.IsFocused) {
                        cell.Focus();
                    }
                    DataGridRow row = FindVisualParent<DataGridRow>(cell);
                    if (row != null) {
                        if (!row.IsSelected) {
                            row.IsSelected = true;
                        }
                    }
                }
            } catch (Exception ex) {
                var container = Piro.Domain.ApplicationContext.Context().CompositionContainer;
                Piro.AppController.Interfaces.IApplicationController controller = container.GetExportedValue<Piro.AppController.Interfaces.IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
        
        private static T FindVisualParent<T>(UIElement element) where T : UIElement {
            UIElement parent = element;
            while (parent != null) {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null) {
                    return correctlyTyped;
                }
                
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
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
            System.Uri resourceLocater = new System.Uri("/Piro;component/views/detailviews/detailsamplegroupview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Canvas = ((Draviza.Piro.Presentation.Views.DetailViews.DetailSampleGroupView)(target));
            return;
            case 2:
            this.GridRow1 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 3:
            this.GridRow3 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 4:
            this.lblGroupName = ((System.Windows.Controls.Label)(target));
            return;
            case 5:
            this.tbxGroupName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 6:
            this.lblViscosity = ((System.Windows.Controls.Label)(target));
            return;
            case 7:
            this.cbViscosity = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 8:
            this.lblChangeTips = ((System.Windows.Controls.Label)(target));
            return;
            case 9:
            this.chkDoChangeTips = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 10:
            this.sampleDataGrid = ((Draviza.Piro.UIUtils.WPF.ExtendedDataGrid)(target));
            return;
            case 11:
            this.ButtonRemoveFromSamplegroup = ((System.Windows.Controls.Button)(target));
            return;
            case 12:
            this.lblPositionsinGroup = ((System.Windows.Controls.Label)(target));
            return;
            case 13:
            this.lblPositionCount = ((System.Windows.Controls.Label)(target));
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
