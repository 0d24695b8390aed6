namespace Draviza.Piro.AppController.StatusEvents
{
    /// <summary>
    /// Default reason of a status message; the message classes that need their own reasons declare a nested Reason enum.
    /// </summary>
    public enum Reason
    {
        Undefined
    }
}
