// Stand-in for the native splash screen (UnmanagedSplashScreen), which a native library shows before
// WPF loads. That library is not available here: Open and Close only record whether the splash is
// open, and the WPF SplashWindow shown by App is the only splash on screen.
namespace PelvaNia
{
    public class UnmanagedSplashScreen
    {
        private bool _IsOpen;

        public bool IsOpen
        {
            get { return _IsOpen; }
        }

        public void Open()
        {
            _IsOpen = true;
        }

        public void Close()
        {
            _IsOpen = false;
        }
    }
}
