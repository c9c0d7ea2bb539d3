using System;
using System.Windows;
using System.Windows.Controls;
using Valletra.PluginFramework;
using Valletra.WPF.Windows;

namespace PelvaNia
{
    /// <summary>
    /// The options dialog: the option pages of the plugin manager, opened at the page of the task
    /// that asked for it. OK saves the settings; closing without saving reloads them, since
    /// the pages write their settings as they are changed.
    /// </summary>
    public partial class MainOptions : Window
    {
        private bool _saved = false;

        public MainOptions(Task callingTask)
        {
            InitializeComponent();
            _OptionTasks.ItemsSource = PluginMgr.Current.OptionTaskList;
            _OptionTasks.SelectedItem = FindOptionTask(callingTask);
        }

        /// <summary>
        /// The calling task when it is an option page, else the page that lists the task's key, else
        /// the first page.
        /// </summary>
        private static Task FindOptionTask(Task callingTask)
        {
            foreach (OptionTask optionTask in PluginMgr.Current.OptionTaskList)
            {
                if (optionTask == callingTask || (callingTask != null && optionTask.TaskKeys.Contains(callingTask.Key)))
                {
                    return optionTask;
                }
            }
            return (PluginMgr.Current.OptionTaskList.Count > 0) ? PluginMgr.Current.OptionTaskList[0] : null;
        }

        private void OptionTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Task optionTask = _OptionTasks.SelectedItem as Task;
            if (optionTask != null)
            {
                _OptionArea.Content = PluginMgr.Current.SelectTask(optionTask);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            _saved = ((ApplicationBase)Application.Current).SaveSettings();
            Close();
        }

        private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            PluginMgr.Current.RestoreDefaultSettings();
            ((ApplicationBase)Application.Current).RestoreDefaultSettings();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The option pages are kept by the plugin manager and shown again next time, unless
            // the dialog closes without saving: then they are dropped with their unsaved changes
            // (a page such as CopyOptions holds its changes until OnSave, which the exit save runs).
            _OptionArea.Content = null;
            if (!_saved)
            {
                ((ApplicationBase)Application.Current).ReloadSettings();
                PluginMgr.Current.ActiveOptionTaskUIList.Clear();
            }
        }
    }
}
