using System;
using System.Runtime.InteropServices;

namespace Telmeria.Sysatia.Sync.WPF
{
    /// <summary>
    /// Calls into Windows: keeping the computer awake, and telling Explorer that an item changed
    /// so it redraws its overlay.
    /// </summary>
    public static class ShellIntegration
    {
        [Flags]
        private enum ExecutionState : uint
        {
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_CONTINUOUS = 0x80000000,
        }

        private const int SHCNE_UPDATEDIR = 0x00001000;
        private const int SHCNE_UPDATEITEM = 0x00002000;
        private const uint SHCNF_PATHW = 0x0005;
        private const uint SHCNF_FLUSHNOWAIT = 0x3000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, IntPtr dwItem2);

        /// <summary>
        /// With false, the system does not go to sleep until this is called again with true. The
        /// state belongs to the calling thread, so it is set from the UI thread, which lives as
        /// long as the application.
        /// </summary>
        public static void AllowSleepMode(bool allow)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => AllowSleepMode(allow)));
                return;
            }
            SetThreadExecutionState(allow
                ? ExecutionState.ES_CONTINUOUS
                : ExecutionState.ES_CONTINUOUS | ExecutionState.ES_SYSTEM_REQUIRED);
        }

        public static void NotifyItem(string path)
        {
            SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_PATHW | SHCNF_FLUSHNOWAIT, path, IntPtr.Zero);
        }

        public static void NotifyDirectory(string path)
        {
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW | SHCNF_FLUSHNOWAIT, path, IntPtr.Zero);
        }
    }
}
