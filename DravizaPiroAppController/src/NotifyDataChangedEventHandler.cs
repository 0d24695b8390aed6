namespace Draviza.Piro.AppController
{
    /// <summary>
    /// Handles the controller's NotifyDataChangedEvent.
    /// </summary>
    public delegate void NotifyDataChangedEventHandler(object sender, DataChangedEventArgs e);
}
