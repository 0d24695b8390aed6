namespace Draviza.Piro.Presentation
{
    /// <summary>
    /// The window messages of NativeMethods.MessageHandler. No handler of the program takes a
    /// message, so no message number is named.
    /// </summary>
    internal enum WM
    {
    }
}
