using System;

namespace Draviza.Piro.Domain.Exceptions
{
    /// <summary>
    /// Raised when a reaction cannot be created; the message is a text key the user interface
    /// shows (e.g. "TargetPositionsAlreadyHaveFunctionalArea").
    /// </summary>
    [Serializable]
    public class ReactionCreateException : Exception
    {
        public ReactionCreateException(string message) : base(message) { }
    }
}
