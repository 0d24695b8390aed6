/*
 * Holds the message and four button captions for a warning dialog, adding a fourth caption to the
 * three-button form.
 */
namespace Draviza.Piro.AppController.MessageDialogInfos
{
    public class WarningMessageDialogWithFourButtonsInfo : WarningMessageDialogWithThreeButtonsInfo
    {
        string _button4Name;

        /// <summary>
        /// Button4Name stays null until it is set through the property.
        /// </summary>
        public WarningMessageDialogWithFourButtonsInfo()
        {
        }

        public WarningMessageDialogWithFourButtonsInfo(string message, string button1Name, string button2Name, string button3Name, string button4Name)
            : base(message, button1Name, button2Name, button3Name)
        {
            Button4Name = button4Name;
        }

        public string Button4Name
        {
            get { return _button4Name; }
            set { _button4Name = value; }
        }
    }
}
