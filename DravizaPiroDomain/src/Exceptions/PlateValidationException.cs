using System;

namespace Draviza.Piro.Domain.Exceptions
{
    /// <summary>
    /// Raised when a plate cannot be created, added or moved as asked.
    /// </summary>
    [Serializable]
    public class PlateValidationException : Exception
    {
        public PlateValidationException(string message) : base(message) { }
    }
}
