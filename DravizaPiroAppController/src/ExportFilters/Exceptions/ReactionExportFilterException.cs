using System;

namespace Draviza.Piro.AppController.ExportFilters.Exceptions
{
    /// <summary>
    /// Thrown by a reaction export filter when the reactions cannot be exported; the cause is the
    /// inner exception.
    /// </summary>
    public class ReactionExportFilterException : Exception
    {
        public ReactionExportFilterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
