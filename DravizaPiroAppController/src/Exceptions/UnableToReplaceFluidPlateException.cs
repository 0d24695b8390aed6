using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when a fluid plate cannot be replaced by another; the message is a text key.
    /// </summary>
    public class UnableToReplaceFluidPlateException : Exception
    {
        /// <param name="message">A text key that the catcher translates.</param>
        public UnableToReplaceFluidPlateException(string message)
            : base(message)
        {
        }
    }
}
