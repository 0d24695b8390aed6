using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when a project file cannot be read as a project.
    /// </summary>
    public class InvalidProjectFileFormatException : Exception
    {
        public InvalidProjectFileFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
