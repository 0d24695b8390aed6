namespace Draviza.Piro.Presentation.Views.DetailViews
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows;
    using System.Windows.Controls;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.Domain;
    using Draviza.Piro.ViewModels.Views;
    using System.Waf.Applications;

    /// <summary>
    /// Interaction logic for DetailReagentsView.xaml
    /// </summary>
    [Export(typeof(IDetailReagentsView))]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class DetailReagentsView : UserControl, IDetailReagentsView
    {
        public DetailReagentsView()
        {
            this.InitializeComponent();
        }

        public void DataGridRowSelectedBringIntoView(object sender, RoutedEventArgs args)
        {
            try
            {
                DataGridRow rowSender = args.OriginalSource as DataGridRow;
                rowSender.BringIntoView();
            }
            catch (System.Exception ex)
            {
                CompositionContainer container = ApplicationContext.Context().CompositionContainer;
                IApplicationController controller = container.GetExportedValue<IApplicationController>();
                controller.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        #region IView Members

        object IView.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion
    }
}
