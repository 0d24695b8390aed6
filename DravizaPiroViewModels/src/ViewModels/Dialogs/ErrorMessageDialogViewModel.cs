using System;
using System.Waf.Applications;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The error dialog: the message, and the exception whose details the view shows.
    /// </summary>
    public class ErrorMessageDialogViewModel : ViewModel<IErrorMessageDialogView>
    {
        public ErrorMessageDialogViewModel(IErrorMessageDialogView view, IApplicationController appCtrl) : base(view)
        {
        }

        public string ErrorMessage { get; set; }

        public Exception ExceptionToDisplay { get; set; }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }
    }
}
