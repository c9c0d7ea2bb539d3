using System.Collections.Generic;
using System.Windows;
using PelvaNia.Framework;
using Valletra.PluginFramework;

namespace PelvaNia
{
    /// <summary>
    /// The guide page of a category: a button for each task of the category. The Home page lists
    /// the tasks of every category.
    /// </summary>
    public partial class CategoryPage : RcGuidePageTaskUI
    {
        public CategoryPage()
        {
            InitializeComponent();
            Loaded += CategoryPage_Loaded;
        }

        private void CategoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            List<Task> tasks = new List<Task>();
            foreach (Task task in PluginMgr.Current.TaskList)
            {
                if (!(task is MenuTask) && !(task is GuidePageTask) && task.State != Task.TaskState.Hidden
                    && (TaskInfo.CategoryKey == "Home" || task.CategoryKey == TaskInfo.CategoryKey))
                {
                    tasks.Add(task);
                }
            }
            _Tasks.ItemsSource = tasks;
        }

        private void Task_Click(object sender, RoutedEventArgs e)
        {
            PluginMgr.Current.SelectTask((Task)((FrameworkElement)sender).DataContext);
        }
    }
}
