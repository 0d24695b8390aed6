using System;

namespace Draviza.Piro.Domain.Exceptions
{
    /// <summary>
    /// Raised when positions cannot be removed from a functional area.
    /// </summary>
    [Serializable]
    public class RemoveFunctionalAreaException : Exception
    {
        public RemoveFunctionalAreaException() { }
        public RemoveFunctionalAreaException(string message) : base(message) { }
    }
}
