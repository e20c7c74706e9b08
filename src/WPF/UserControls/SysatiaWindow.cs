/*
 * Window base class that can remove the title-bar system menu, and with it the close button.
 * ShowDecoration is true by default. If it is false once the window has loaded, the Loaded handler
 * clears WS_SYSMENU in the native window style.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    public class SysatiaWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// If set to false, the close button will be disabled.
        /// </summary>
        public bool ShowDecoration
        {
            get;
            set;
        }

        /// <summary>
        /// Runs on Loaded, when the native handle exists; changing ShowDecoration after that has no
        /// effect.
        /// </summary>
        private void CloseHideButton(object sender, EventArgs e)
        {
            if (!this.ShowDecoration)
            {
                var hwnd = new WindowInteropHelper(this).Handle;

                // Change the window style to not show a close button
                var style = GetWindowLong(hwnd, GWL_STYLE);
                // Only the WS_SYSMENU bit is cleared, and every other style bit is written back
                // unchanged.
                style &= ~WS_SYSMENU;
                SetWindowLong(hwnd, GWL_STYLE, style);
            }
        }

        public SysatiaWindow()
        {
            this.ShowDecoration = true;
            this.Loaded += this.CloseHideButton;
        }
    }
}
