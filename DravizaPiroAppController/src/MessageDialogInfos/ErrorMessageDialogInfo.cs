using System;

namespace Draviza.Piro.AppController.MessageDialogInfos
{
    /// <summary>
    /// Data for the error dialog: the message and the exception whose details it shows.
    /// </summary>
    public class ErrorMessageDialogInfo
    {
        public ErrorMessageDialogInfo(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; set; }

        public Exception Exception { get; set; }
    }
}
