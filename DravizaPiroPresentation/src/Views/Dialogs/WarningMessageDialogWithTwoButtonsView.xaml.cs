namespace Draviza.Piro.Presentation.Views.Dialogs
{
    using System.CodeDom.Compiler;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Draviza.Piro.ViewModels.Views;
    using System.Waf.Applications;

    /// <summary>
    /// Interaction logic for WarningMessageDialogWithTwoButtonsView.xaml
    /// </summary>
    [Export(typeof(IWarningMessageDialogWithTwoButtonsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class WarningMessageDialogWithTwoButtonsView : Window, IWarningMessageDialogWithTwoButtonsView
    {
        public WarningMessageDialogWithTwoButtonsView()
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

        #region IWarningMessageDialogWithTwoButtonsView Members
        
        public void ShowDialog(object owner)
        {
            this.Owner = owner as Window;
            this.ShowDialog();
        }

        void IWarningMessageDialogWithTwoButtonsView.Close()
        {
            this.Close();
        }

        #endregion
    }
}
