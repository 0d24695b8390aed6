using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when no further sample group can be created.
    /// </summary>
    public class SampleGroupLimitReachedException : Exception
    {
        public SampleGroupLimitReachedException()
        {
        }
    }
}
