using System.Collections.Generic;

namespace Telmeria.Sysatia.Sync
{
    /// <summary>
    /// Lets a later launch hand its command-line arguments to the instance already running.
    /// </summary>
    public interface ISingleInstanceApp
    {
        // This method will be called after the main program has already started
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
