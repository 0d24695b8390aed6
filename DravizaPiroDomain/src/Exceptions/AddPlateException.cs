using System;

namespace Draviza.Piro.Domain.Exceptions
{
    /// <summary>
    /// Raised when a plate cannot be put on the arrestor asked for.
    /// </summary>
    [Serializable]
    public class AddPlateException : Exception
    {
        public AddPlateException(string message) : base(message) { }
    }
}
