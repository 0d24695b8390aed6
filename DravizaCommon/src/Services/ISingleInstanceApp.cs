using System.Collections.Generic;

namespace Draviza.Common.Services
{
    /// <summary>
    /// An application of which only one instance runs (see SingleInstance).
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Takes the command line of a later launch (element 0 is the program's path).
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
