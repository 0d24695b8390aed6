namespace Draviza.Piro.AppController.MessageDialogInfos
{
    /// <summary>
    /// The button of a message dialog that the user clicked, counted from the left; None until a button is clicked.
    /// </summary>
    public enum ButtonClicked
    {
        None,
        Button1,
        Button2,
        Button3,
        Button4
    }
}
