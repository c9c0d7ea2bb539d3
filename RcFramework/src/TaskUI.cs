using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valletra.PluginFramework
{
    /// <summary>
    /// The UI of a content task. Raises PropertyChanged for its state properties, and "TaskCursor" when its
    /// Cursor changes (PluginMgr passes that on as OnTaskAreaCursorChange).
    /// </summary>
    public class TaskUI : UserControl, INotifyPropertyChanged
    {
        public ContentTask TaskInfo { get; set; }

        private Boolean _Busy;
        public Boolean Busy
        {
            get { return _Busy; }
            set { _Busy = value; NotifyPropertyChanged("Busy"); }
        }

        private Boolean _NeedsAttention;
        public Boolean NeedsAttention
        {
            get { return _NeedsAttention; }
            set { _NeedsAttention = value; NotifyPropertyChanged("NeedsAttention"); }
        }

        private Boolean _ProjectModified;
        public Boolean ProjectModified
        {
            get { return _ProjectModified; }
            set { _ProjectModified = value; NotifyPropertyChanged("ProjectModified"); }
        }

        private Boolean _UnableToSaveProject;
        public Boolean UnableToSaveProject
        {
            get { return _UnableToSaveProject; }
            set { _UnableToSaveProject = value; NotifyPropertyChanged("UnableToSaveProject"); }
        }

        private String _ProjectFileName;
        public String ProjectFileName
        {
            get { return _ProjectFileName; }
            set { _ProjectFileName = value; NotifyPropertyChanged("ProjectFileName"); }
        }

        /// <summary>
        /// Files opened with the task (by file association); a task that takes files overrides this.
        /// </summary>
        public virtual void HandleFiles(String[] files)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == CursorProperty)
            {
                NotifyPropertyChanged("TaskCursor");
            }
        }

        /// <summary>
        /// Creates the UI of a content task: an object of class ClassName (for a guide page showing a local HTML
        /// page, FullTypeName) from ClassAssembly, which is loaded from ClassAssemblyLocation in the plugin folder
        /// when the task came from the plugin information cache. Returns null when the class is not a TaskUI.
        /// </summary>
        public static TaskUI CreateUI(ContentTask taskItem)
        {
            GuidePageTask guidePage = taskItem as GuidePageTask;
            String className = (guidePage != null && guidePage.bShowHtml && !String.IsNullOrEmpty(guidePage.FullTypeName)) ? guidePage.FullTypeName : taskItem.ClassName;
            TaskUI taskUI = null;

            if (!String.IsNullOrEmpty(className))
            {
                if (taskItem.ClassAssembly == null)
                {
                    taskItem.ClassAssembly = PluginMgr.Current.LoadServicePluginAssembly(taskItem.ClassAssemblyLocation, null);
                }
                if (taskItem.ClassAssembly != null)
                {
                    taskUI = taskItem.ClassAssembly.CreateInstance(className) as TaskUI;
                }
            }

            if (taskUI != null)
            {
                taskUI.TaskInfo = taskItem;
            }
            return taskUI;
        }
    }

    /// <summary>
    /// List of task UIs; Find returns the UI of a task, or null.
    /// </summary>
    public class TaskUIs : ObservableCollection<TaskUI>
    {
        public TaskUI Find(Task taskItem)
        {
            foreach (TaskUI taskUI in this)
            {
                if (taskUI.TaskInfo == taskItem)
                {
                    return taskUI;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Commands the main window sends to the current task UI. The file and help commands are the application
    /// commands, so a task binding ApplicationCommands.Help (or Save, ...) receives them.
    /// </summary>
    public static class PluginCommands
    {
        public static RoutedCommand FileNewCommand = ApplicationCommands.New;
        public static RoutedCommand FileOpenCommand = ApplicationCommands.Open;
        public static RoutedCommand FileOpenLegacyCommand = new RoutedCommand("FileOpenLegacy", typeof(PluginCommands));
        public static RoutedCommand FileSaveCommand = ApplicationCommands.Save;
        public static RoutedCommand FileSaveAsCommand = ApplicationCommands.SaveAs;
        public static RoutedCommand HelpCommand = ApplicationCommands.Help;
        public static RoutedCommand TutorialCommand = new RoutedCommand("Tutorial", typeof(PluginCommands));
        public static RoutedCommand ActivateCommand = new RoutedCommand("Activate", typeof(PluginCommands));
    }

    /// <summary>
    /// Parameter of the help and tutorial commands; the task sets Handled when it showed its help.
    /// </summary>
    public class HelpArgs
    {
        public Boolean Handled { get; set; }
    }
}
