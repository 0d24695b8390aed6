using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when a sample group cannot be deleted because other groups use it; the message names them.
    /// </summary>
    public class SampleGroupInUseException : Exception
    {
        /// <param name="message">A text key that the catcher translates.</param>
        public SampleGroupInUseException(string message)
            : base(message)
        {
        }
    }
}
