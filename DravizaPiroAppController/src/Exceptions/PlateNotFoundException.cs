using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when the plate repository has no plate definition with the given guid.
    /// </summary>
    public class PlateNotFoundException : Exception
    {
        public PlateNotFoundException(string plateGuid, string plateDisplayName)
            : base("Plate '" + plateDisplayName + "' (" + plateGuid + ") was not found.")
        {
        }
    }
}
