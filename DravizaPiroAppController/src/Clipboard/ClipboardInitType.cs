namespace Draviza.Piro.AppController.Clipboard
{
    /// <summary>
    /// Tells how the content of a clipboard got there, so pasting knows how to treat it.
    /// </summary>
    public enum ClipboardInitType
    {
        FromCopy,
        FromCut
    }
}
