using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when the plate repository has no plate definition with the given guid.
    /// </summary>
    public class PlateNotFoundException : Exception
    {
        private readonly string _plateGuid;
        private readonly string _plateDisplayName;

        public PlateNotFoundException(string plateGuid, string plateDisplayName)
            : base("Plate '" + plateDisplayName + "' (" + plateGuid + ") was not found.")
        {
            _plateGuid = plateGuid;
            _plateDisplayName = plateDisplayName;
        }

        public string PlateGuid
        {
            get { return _plateGuid; }
        }

        public string PlateDisplayName
        {
            get { return _plateDisplayName; }
        }
    }
}
