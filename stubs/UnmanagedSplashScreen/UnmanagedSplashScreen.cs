// Stand-in for the native splash screen (UnmanagedSplashScreen), which a native library shows before
// WPF loads. That library is not available here: Open and Close do nothing, and the WPF
// SplashWindow shown by App is the only splash on screen.
namespace PelvaNia
{
    public class UnmanagedSplashScreen
    {
        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
