using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Media;

namespace Valletra.PluginFramework
{
    /// <summary>
    /// Task types as stored in the TaskType column of the plugin information cache (Plugin.SaveTaskInformation writes 0-5).
    /// </summary>
    public enum TaskTypeEnum
    {
        EmbeddedTask = 0,
        OptionTask = 1,
        MenuTask = 2,
        GuidePageTask = 3,
        ContentTask = 4,
        LauncherTask = 5
    }

    /// <summary>
    /// How often the UI of an embedded task is created: once and reused.
    /// </summary>
    public enum CreateKind
    {
        OnlyOnce
    }

    /// <summary>
    /// A task a plugin offers, shown in a category and sub-category of PluginMgr.CategoryList.
    /// Priorities: the higher value wins.
    /// </summary>
    public class Task
    {
        public enum TaskState
        {
            Normal,
            Hidden,
            Disabled
        }

        /// <summary>
        /// Key of the plugin that added the task (set by PluginMgr.AddPlugin).
        /// </summary>
        internal String _PluginKey;

        public Task()
        {
            _FileAssociationList = new List<FileAssociation>();
        }

        public String Key { get; set; }
        public String DisplayName { get; set; }
        public String MenuDisplayName { get; set; }
        public String Description { get; set; }
        public String CategoryKey { get; set; }
        public String SubCategoryKey { get; set; }
        public Brush Icon { get; set; }
        public uint Priority { get; set; }
        public uint FrequentTasksPriority { get; set; }
        public int CategoryFeaturedTasksPriority { get; set; }
        public Boolean ShowInFrequentTasksList { get; set; }
        public Boolean ShowInMenus { get; set; }
        public Boolean NeedsAttention { get; set; }
        public TaskState State { get; set; }
        public String TrialFeatureName { get; set; }
        public DateTime LastRunTime { get; set; }
        public int RunCount { get; set; }
        public Boolean EnableWriteTrackingInfo { get; set; }

        // Gray launcher: a task the gray plugin config marks as not installed; clicking it opens GrayURL.
        public Boolean IsGrayLauncher { get; set; }
        public String GrayURL { get; set; }
        public String PopupText { get; set; }
        public String LearnMoreText { get; set; }
        public Boolean bUnavailable { get; set; }
        public String tpid { get; set; }

        public Boolean IsLauncher
        {
            get { return this is LauncherTask; }
        }

        /// <summary>
        /// The category named by CategoryKey in PluginMgr.Current.CategoryList, or null.
        /// </summary>
        public Category Category
        {
            get { return PluginMgr.Current.CategoryList[CategoryKey]; }
        }

        /// <summary>
        /// The sub-category named by SubCategoryKey in the task's category, or null.
        /// </summary>
        public Category SubCategory
        {
            get
            {
                Category category = Category;
                return (category == null) ? null : category.SubCategories[SubCategoryKey];
            }
        }

        private List<FileAssociation> _FileAssociationList;
        public List<FileAssociation> FileAssociationList
        {
            get { return _FileAssociationList; }
        }
    }

    /// <summary>
    /// A task whose UI is a TaskUI of class ClassName in ClassAssembly (see TaskUI.CreateUI).
    /// </summary>
    public class ContentTask : Task
    {
        public Assembly ClassAssembly { get; set; }
        /// <summary>
        /// File name of the class assembly in the plugin folder; used when ClassAssembly is not loaded yet.
        /// </summary>
        public String ClassAssemblyLocation { get; set; }
        public String ClassName { get; set; }
        public Uri ContentUri { get; set; }
        public Boolean ProjectSaveEnabled { get; set; }
    }

    public class EmbeddedTask : ContentTask
    {
        public EmbeddedTask()
        {
            AddToActiveList = true;
        }

        public Boolean AddToActiveList { get; set; }
        public String BusyText { get; set; }
        public CreateKind CreateKind { get; set; }
        public String LongName { get; set; }
    }

    /// <summary>
    /// The guide page of a category. When the gray plugin config names a local HTML page for the category,
    /// bShowHtml is set and the UI of class FullTypeName shows LocalHtmlPage.
    /// </summary>
    public class GuidePageTask : ContentTask
    {
        public String HelpFile { get; set; }
        public String HelpTopic { get; set; }
        public Boolean bShowHtml { get; set; }
        public String FullTypeName { get; set; }
        public String LocalHtmlPage { get; set; }
    }

    /// <summary>
    /// An options page; TaskKeys are the keys of the tasks whose options it holds.
    /// </summary>
    public class OptionTask : ContentTask
    {
        private List<String> _TaskKeys = new List<String>();
        public List<String> TaskKeys
        {
            get { return _TaskKeys; }
        }
    }

    /// <summary>
    /// A task run from a menu: PluginMgr.SelectTask calls Initialize, Execute and Cleanup.
    /// </summary>
    public class MenuTask : Task
    {
        public enum DisplayOption
        {
            DisplayInMenu,
            DisplayOnUI
        }

        public DisplayOption DisplayOptions { get; set; }

        public virtual void Initialize(object parameter)
        {
        }

        public virtual void Execute()
        {
        }

        public virtual void Cleanup()
        {
        }

        /// <summary>
        /// Whether the menu item is to be shown at all.
        /// </summary>
        public virtual bool OnQueryDisplay()
        {
            return true;
        }
    }

    /// <summary>
    /// A task that starts an installed program (LaunchPath, looked up under App Paths) with CommandLineArguments.
    /// </summary>
    public class LauncherTask : Task
    {
        public String LaunchPath { get; set; }
        public String CommandLineArguments { get; set; }

        /// <summary>
        /// The task itself, as the launcher handler reads its names through TaskInfo like a TaskUI's.
        /// </summary>
        public LauncherTask TaskInfo
        {
            get { return this; }
        }
    }

    /// <summary>
    /// Task list; the string indexer returns the task with that key (case-insensitive), or null.
    /// </summary>
    public class Tasks : ObservableCollection<Task>
    {
        public Task this[String key]
        {
            get
            {
                foreach (Task task in this)
                {
                    if (String.Compare(task.Key, key, true) == 0)
                    {
                        return task;
                    }
                }
                return null;
            }
        }
    }
}
