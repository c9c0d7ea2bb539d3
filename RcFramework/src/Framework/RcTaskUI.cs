using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Valletra.PluginFramework;

namespace PelvaNia.Framework
{
    /// <summary>
    /// Base of the task screens. A screen fills ProgressData, CompleteData and ErrorData and
    /// sets TaskState (or TaskUIState); the host's progress/error/complete panel shows the
    /// matching view over the screen and sends its commands to the data's CommandTarget.
    /// </summary>
    public class RcTaskUI : TaskUI
    {
        public static readonly DependencyProperty TaskStateProperty = DependencyProperty.Register("TaskState", typeof(TaskState), typeof(RcTaskUI),
            new PropertyMetadata(TaskState.Input, OnTaskStateChanged));

        public static readonly DependencyProperty TaskUIStateProperty = DependencyProperty.Register("TaskUIState", typeof(TaskUIState), typeof(RcTaskUI),
            new PropertyMetadata(TaskUIState.Normal));

        /// <summary>
        /// Paths locked by a task screen, with the screen that holds each.
        /// </summary>
        private static readonly Dictionary<string, RcTaskUI> _LockedPaths = new Dictionary<string, RcTaskUI>(StringComparer.OrdinalIgnoreCase);

        private readonly ProgressInfo _ProgressData = new ProgressInfo();
        private readonly CompleteInfo _CompleteData = new CompleteInfo();
        private readonly ErrorInfo _ErrorData = new ErrorInfo();

        public ProgressInfo ProgressData
        {
            get { return _ProgressData; }
        }

        public CompleteInfo CompleteData
        {
            get { return _CompleteData; }
        }

        public ErrorInfo ErrorData
        {
            get { return _ErrorData; }
        }

        /// <summary>
        /// The screen's job state; setting it also sets TaskUIState.
        /// </summary>
        public TaskState TaskState
        {
            get { return (TaskState)GetValue(TaskStateProperty); }
            set { SetValue(TaskStateProperty, value); }
        }

        /// <summary>
        /// The view the panel shows: Normal hides it.
        /// </summary>
        public TaskUIState TaskUIState
        {
            get { return (TaskUIState)GetValue(TaskUIStateProperty); }
            set { SetValue(TaskUIStateProperty, value); }
        }

        private static void OnTaskStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TaskUIState uiState;
            switch ((TaskState)e.NewValue)
            {
                case TaskState.Progress:
                    uiState = TaskUIState.Progress;
                    break;
                case TaskState.Complete:
                    uiState = TaskUIState.Complete;
                    break;
                case TaskState.Retry:
                case TaskState.Warning:
                    uiState = TaskUIState.ErrorAtStart;
                    break;
                case TaskState.Error:
                    uiState = TaskUIState.Error;
                    break;
                default:
                    // Input and RequestExit go back to the screen itself.
                    uiState = TaskUIState.Normal;
                    break;
            }
            ((RcTaskUI)d).TaskUIState = uiState;
        }

        /// <summary>
        /// Locks a path (a drive) for this screen. Returns false when another screen holds it;
        /// locking a path this screen already holds succeeds.
        /// </summary>
        public bool LockPath(string path)
        {
            lock (_LockedPaths)
            {
                RcTaskUI owner;
                if (_LockedPaths.TryGetValue(path, out owner) && owner != this)
                {
                    return false;
                }
                _LockedPaths[path] = this;
                return true;
            }
        }

        /// <summary>
        /// Releases every path this screen locked.
        /// </summary>
        public void UnlockPaths()
        {
            lock (_LockedPaths)
            {
                foreach (string path in _LockedPaths.Where(p => p.Value == this).Select(p => p.Key).ToList())
                {
                    _LockedPaths.Remove(path);
                }
            }
        }

        /// <summary>
        /// In the designer there is no host: makes a plugin manager with the given plugin (and
        /// its services) the current one.
        /// </summary>
        protected void IntializePluginMgrForDesigner(Plugin plugin)
        {
            RcPluginMgr pluginMgr = new RcPluginMgr();
            Application.Current.Resources[PluginMgr.PluginMgrKey] = pluginMgr;
            pluginMgr.AddPlugin(plugin);
        }
    }
}
