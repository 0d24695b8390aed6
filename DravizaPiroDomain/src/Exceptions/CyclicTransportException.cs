using System;

namespace Draviza.Piro.Domain.Exceptions
{
    /// <summary>
    /// Raised when a fluid transport would close a cycle: its target already feeds its source.
    /// </summary>
    [Serializable]
    public class CyclicTransportException : Exception
    {
        public CyclicTransportException() { }
        public CyclicTransportException(string message) : base(message) { }
    }
}
