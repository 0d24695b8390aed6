namespace Draviza.Piro.Presentation.Views.Dialogs
{
    using System.CodeDom.Compiler;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Draviza.Piro.ViewModels.Views;
    using System.Waf.Applications;

    /// <summary>
    /// Interaction logic for WarningMessageDialogWithThreeButtonsView.xaml
    /// </summary>
    [Export(typeof(IWarningMessageDialogWithThreeButtonsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class WarningMessageDialogWithThreeButtonsView : Window, IWarningMessageDialogWithThreeButtonsView
    {
        public WarningMessageDialogWithThreeButtonsView()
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

        #region IWarningMessageDialogWithThreeButtonsView Members
        
        public void ShowDialog(object owner)
        {
            this.Owner = owner as Window;
            this.ShowDialog();
        }

        void IWarningMessageDialogWithThreeButtonsView.Close()
        {
            this.Close();
        }

        #endregion
    }
}
