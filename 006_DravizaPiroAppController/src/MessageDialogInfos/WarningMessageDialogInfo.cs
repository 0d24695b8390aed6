namespace Draviza.Piro.AppController.MessageDialogInfos
{
    /// <summary>
    /// Data for the one-button warning dialog; IsError shows it as an error.
    /// </summary>
    public class WarningMessageDialogInfo
    {
        public WarningMessageDialogInfo(string message, bool isError)
        {
            Message = message;
            IsError = isError;
        }

        public string Message { get; set; }

        public bool IsError { get; set; }
    }
}
