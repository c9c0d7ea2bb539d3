/*
 * Declares the user32 and kernel32 entry points the applications call for window lookup,
 * activation and power state, plus a WinForms-based folder picker. The window calls work together:
 * EnumWindows passes each top-level window to a callback, GetWindowThreadProcessId maps it to its
 * process, and IsWindowVisible, GetWindow and GetWindowRect narrow the choice. RECT has the layout
 * that GetWindowRect fills in.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Valletra.WPF.Windows.Interop
{
    /// <summary>
    /// The user32 and kernel32 calls the applications make.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// The GetWindow command that returns a window's owner; GetWindow returns zero for a window
        /// without one.
        /// </summary>
        public const uint GW_OWNER = 4;

        [Flags]
        public enum EXECUTION_STATE : uint
        {
            /// <summary>
            /// Keeps the requested execution state in effect until the next SetThreadExecutionState
            /// call, rather than resetting the idle timer only once.
            /// </summary>
            ES_CONTINUOUS = 0x80000000
        }

        public delegate bool EnumThreadWindowsCallback(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumThreadWindowsCallback callback, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// Unicode marshalling passes the name as UTF-16, and the same name yields the same message
        /// number in every process.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        [DllImport("kernel32.dll")]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// Lets the user pick a folder. Returns the chosen folder, also given in path, or null
        /// when the user cancels.
        /// </summary>
        public static string SelectFolder(string title, out string path, Window owner)
        {
            path = null;
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = title;
                System.Windows.Forms.NativeWindow parent = new System.Windows.Forms.NativeWindow();
                // Wrapping the WPF window's handle lets the WinForms dialog use it as owner, so
                // the dialog stays above that window and blocks it.
                if (owner != null)
                {
                    parent.AssignHandle(new WindowInteropHelper(owner).Handle);
                }
                try
                {
                    if (dlg.ShowDialog(parent) == System.Windows.Forms.DialogResult.OK)
                    {
                        path = dlg.SelectedPath;
                    }
                }
                finally
                {
                    // Detaches the borrowed handle even when the dialog throws, so the
                    // NativeWindow does not keep hold of the WPF window.
                    parent.ReleaseHandle();
                }
            }
            return path;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// For example, Left 100 and Right 400 give a width of 300, because the right and bottom
        /// edges lie just outside the rectangle.
        /// </summary>
        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }
    }
}
