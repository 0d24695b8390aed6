using System;

namespace Draviza.Piro.AppController.Clipboard.Exceptions
{
    /// <summary>
    /// Thrown when a clipboard is to be made from items of different types, or of a type no
    /// clipboard handles.
    /// </summary>
    [Serializable]
    public class UnableToCreateClipboardFromDifferentTypesException : Exception
    {
        public UnableToCreateClipboardFromDifferentTypesException() : base() { }
    }
}
