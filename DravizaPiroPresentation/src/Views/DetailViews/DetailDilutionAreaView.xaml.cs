namespace Draviza.Piro.Presentation.Views.DetailViews
{
    using System.CodeDom.Compiler;
    using System.ComponentModel.Composition;
    using System.Windows.Controls;
    using Draviza.Piro.ViewModels.Views;
    using System.Waf.Applications;

    /// <summary>
    /// Interaction logic for DetailDilutionAreaView.xaml
    /// </summary>
    [Export(typeof(IDetailDilutionAreaView))]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class DetailDilutionAreaView : UserControl, IDetailDilutionAreaView
    {
        public DetailDilutionAreaView()
        {
            this.InitializeComponent();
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
