namespace Draviza.Piro.AppController.MessageDialogInfos
{
    /// <summary>
    /// Data for the warning dialog: its message, and whether it offers no Cancel button.
    /// </summary>
    public class WarningMessageDialogInfo
    {
        public WarningMessageDialogInfo(string message, bool noCancelButton)
        {
            Message = message;
            NoCancelButton = noCancelButton;
        }

        public string Message { get; set; }

        public bool NoCancelButton { get; set; }
    }
}
