/*
 * Carries the data for a warning dialog with three buttons. Callers set the message and the three
 * button captions, and the button the user pressed comes back through ButtonClicked. The third
 * button can be disabled, and a callback can be attached to it that receives this info object.
 */
namespace Draviza.Piro.AppController.MessageDialogInfos
{
    public class WarningMessageDialogWithThreeButtonsInfo
    {
        /// <summary>
        /// The handler receives the info object itself, so it can read the dialog's message and
        /// flags or change them.
        /// </summary>
        public delegate void Button3ClickedDelegate(WarningMessageDialogWithThreeButtonsInfo info);

        private string _message;
        private string _button1Name;
        private string _button2Name;
        private string _button3Name;
        private ButtonClicked _buttonClicked;
        private bool _isError;

        /// <summary>
        /// The third button stays enabled unless a caller switches it off.
        /// </summary>
        private bool _isButton3Enabled = true;
        /// <summary>
        /// Leaves the message and all captions null and IsError false; properties are set
        /// afterwards.
        /// </summary>
        public WarningMessageDialogWithThreeButtonsInfo()
        {

        }

        public WarningMessageDialogWithThreeButtonsInfo(string message, string button1Name, string button2Name, string button3Name)
        {
            Message = message;
            Button1Name = button1Name;
            Button2Name = button2Name;
            Button3Name = button3Name;
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public string Button1Name
        {
            get { return _button1Name; }
            set { _button1Name = value; }
        }

        public string Button2Name
        {
            get { return _button2Name; }
            set { _button2Name = value; }
        }

        public string Button3Name
        {
            get { return _button3Name; }
            set { _button3Name = value; }
        }

        public ButtonClicked ButtonClicked
        {
            get { return _buttonClicked; }
            set { _buttonClicked = value; }
        }

        public bool IsButton3Enabled
        {
            get { return _isButton3Enabled; }
            set { _isButton3Enabled = value; }
        }

        public bool IsError
        {
            get { return _isError; }
            set { _isError = value; }
        }

        public Button3ClickedDelegate Button3Clicked { get; set; }
    }
}
