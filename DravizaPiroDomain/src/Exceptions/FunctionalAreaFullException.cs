using System;

namespace Draviza.Piro.Domain.Exceptions
{
    /// <summary>
    /// Raised when a functional area (a fixed reaction, a storage) has no free position left for
    /// what is to be placed in it. The message is a text key; AdditionalInfo names the area, e.g.
    /// the reaction.
    /// </summary>
    [Serializable]
    public class FunctionalAreaFullException : Exception
    {
        public FunctionalAreaFullException() { }
        public FunctionalAreaFullException(string message) : base(message) { }

        public FunctionalAreaFullException(string message, string additionalInfo) : base(message)
        {
            AdditionalInfo = additionalInfo;
        }

        public string AdditionalInfo { get; private set; }
    }
}
