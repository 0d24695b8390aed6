namespace Draviza.Piro.AppController.MessageDialogInfos
{
    /// <summary>
    /// Data for a warning dialog with two buttons; the clicked button is stored back in
    /// ButtonClicked (Button1 left, Button2 right).
    /// </summary>
    public class WarningMessageDialogWithTwoButtonsInfo
    {
        public WarningMessageDialogWithTwoButtonsInfo()
        {
        }

        public WarningMessageDialogWithTwoButtonsInfo(string message, string button1Name, string button2Name)
        {
            Message = message;
            Button1Name = button1Name;
            Button2Name = button2Name;
        }

        public string Message { get; set; }

        public string Button1Name { get; set; }

        public string Button2Name { get; set; }

        public ButtonClicked ButtonClicked { get; set; }
    }
}
