using System.Windows;
using System.Windows.Threading;

namespace Valletra.WPF.Windows
{
    /// <summary>
    /// Base of the desktop applications. The settings methods are overridden by an application
    /// that keeps settings; here they have nothing to do and report false.
    /// </summary>
    public class ApplicationBase : Application
    {
        public virtual bool SaveSettings()
        {
            return false;
        }

        public virtual bool ReloadSettings()
        {
            return false;
        }

        public virtual bool RestoreDefaultSettings()
        {
            return false;
        }

        /// <summary>
        /// Runs the dispatcher until every queued operation above background priority is done,
        /// so the UI stays responsive inside a waiting loop.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate(object f)
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
