/*
 * Exception type with a parameterless constructor and one that passes its message to Exception.
 */
using System;

namespace Draviza.Piro.Domain.Exceptions
{
    [Serializable]
    public class FunctionalAreaNotFoundException : Exception
    {
        public FunctionalAreaNotFoundException() { }
        public FunctionalAreaNotFoundException(string message) : base(message) { }
    }
}
