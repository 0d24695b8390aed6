using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when the user cancels saving the project.
    /// </summary>
    public class FileSaveAbortedException : Exception
    {
        public FileSaveAbortedException()
        {
        }
    }
}
