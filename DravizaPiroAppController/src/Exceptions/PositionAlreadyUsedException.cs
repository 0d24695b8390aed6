using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when a position is already used by a transport or a reaction; the message is a text key.
    /// </summary>
    public class PositionAlreadyUsedException : Exception
    {
        /// <param name="message">A text key that the catcher translates.</param>
        public PositionAlreadyUsedException(string message)
            : base(message)
        {
        }
    }
}
