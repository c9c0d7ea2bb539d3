using System.Runtime.InteropServices;

namespace PelvaNia.Framework.Utils
{
    /// <summary>
    /// Screen and main window sizes for laying out the task screens.
    /// </summary>
    public static class Functions
    {
        private const int SM_CXSCREEN = 0;
        private const int SM_CYSCREEN = 1;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Width of the primary screen in pixels.
        /// </summary>
        public static int ScreenWidth
        {
            get { return GetSystemMetrics(SM_CXSCREEN); }
        }

        /// <summary>
        /// Height of the primary screen in pixels.
        /// </summary>
        public static int ScreenHeight
        {
            get { return GetSystemMetrics(SM_CYSCREEN); }
        }

        /// <summary>
        /// True when the primary screen is horizontal (landscape).
        /// </summary>
        public static bool getScreenOrientation()
        {
            return ScreenWidth >= ScreenHeight;
        }

        /// <summary>
        /// The main window reports its size on every change; nothing here lays out by it.
        /// </summary>
        public static void MainWindowSizeChanged(double height, double width)
        {
        }
    }
}
