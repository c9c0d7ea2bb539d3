using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using Valletra.PluginFramework;

namespace PelvaNia
{
    /// <summary>
    /// Lists the tasks of the active task UIs. The UIs themselves cannot be the items, as they are
    /// shown in the task area.
    /// </summary>
    public partial class ActiveTasksControl : UserControl
    {
        public ActiveTasksControl()
        {
            InitializeComponent();
            PluginMgr.Current.ActiveTaskUIList.CollectionChanged += ActiveTaskUIList_CollectionChanged;
        }

        private void ActiveTaskUIList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<Task> tasks = new List<Task>();
            foreach (TaskUI taskUI in PluginMgr.Current.ActiveTaskUIList)
            {
                tasks.Add(taskUI.TaskInfo);
            }
            _Tasks.ItemsSource = tasks;
        }

        private void Tasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Task task = _Tasks.SelectedItem as Task;
            if (task != null)
            {
                _Tasks.SelectedItem = null;
                PluginMgr.Current.SelectTask(task);
            }
        }
    }
}
