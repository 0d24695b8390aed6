using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when a storage cannot be created on the given positions; the message is a text key.
    /// </summary>
    public class UnableToCreateStorageException : Exception
    {
        /// <param name="message">A text key that the catcher translates.</param>
        public UnableToCreateStorageException(string message)
            : base(message)
        {
        }
    }
}
