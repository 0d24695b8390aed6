/*
 * Serializable exception type with only a parameterless constructor and no extra data.
 */
using System;

namespace Draviza.Piro.AppController.Clipboard.Exceptions
{
    [Serializable]
    public class InvalidTargetGivenException : Exception
    {
        public InvalidTargetGivenException() : base() { }
    }
}
