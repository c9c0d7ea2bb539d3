/*
 * Builds the main window's menu bar from the plugin manager's lists. The constructor creates one
 * menu per sub-category that has menu tasks, and each time such a menu opens its items are shown
 * or hidden and enabled again from the tasks' current state. The drive menu is not part of
 * construction: a caller adds it through AddDriveListMenuItem once the engine service is
 * available. The File menu items pass straight to the main window, which does the project work.
 */
using System.Windows;
using System.Windows.Controls;
using RCEngineLib;
using Valletra.PluginFramework;

namespace PelvaNia
{
    /// <summary>
    /// The main window's menu bar: the File menu, then a menu for each sub-category that holds menu
    /// tasks (the menu tasks of the plugin manager), then the drive list.
    /// </summary>
    public partial class NWMenu : UserControl
    {
        public NWMenu()
        {
            InitializeComponent();
            // This needs _Menu, which InitializeComponent creates. The menus are built only here,
            // so later changes to the category or task lists are not reflected; only visibility
            // and enabled state are refreshed on opening.
            AddMenuTasks();
        }

        public bool IsSubmenuOpen
        {
            get
            {
                // Items that are not MenuItem fail the as-cast and are skipped.
                foreach (object item in _Menu.Items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null && menuItem.IsSubmenuOpen)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsMenuItemFocused
        {
            get { return _Menu.IsKeyboardFocusWithin; }
        }

        private MainWindow Main
        {
            // The cast throws if the application's main window is not a MainWindow.
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        /// <summary>
        /// Adds the menus in the order of the categories and sub-categories, each item in the order
        /// of the task list.
        /// </summary>
        private void AddMenuTasks()
        {
            foreach (Category category in PluginMgr.Current.CategoryList)
            {
                foreach (Category subCategory in category.SubCategories)
                {
                    // The menu is created only when the first matching task turns up. For example,
                    // if sub-category A has no menu tasks and B has two, only a B menu is added,
                    // holding two items.
                    MenuItem menu = null;
                    foreach (Task task in PluginMgr.Current.TaskList)
                    {
                        // A task needs both the outer category and the sub-category to match.
                        if (task is MenuTask && task.Category == category && task.SubCategory == subCategory)
                        {
                            if (menu == null)
                            {
                                menu = new MenuItem();
                                menu.Header = subCategory.DisplayName;
                                menu.SubmenuOpened += MenuTasks_SubmenuOpened;
                                _Menu.Items.Add(menu);
                            }
                            MenuItem item = new MenuItem();
                            item.Header = task.DisplayName;
                            item.Tag = task;
                            item.Click += MenuTask_Click;
                            menu.Items.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each time a menu opens, its tasks are shown as OnQueryDisplay says, and enabled unless
        /// disabled.
        /// </summary>
        private void MenuTasks_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in ((MenuItem)sender).Items)
            {
                // The cast holds because AddMenuTasks puts only MenuTask items into the menus that
                // carry this handler.
                MenuTask task = (MenuTask)item.Tag;
                // Thanks to short-circuiting, OnQueryDisplay is not called for a Hidden task.
                item.Visibility = (task.State != Task.TaskState.Hidden && task.OnQueryDisplay()) ? Visibility.Visible : Visibility.Collapsed;
                item.IsEnabled = task.State != Task.TaskState.Disabled;
            }
        }

        private void MenuTask_Click(object sender, RoutedEventArgs e)
        {
            PluginMgr.Current.SelectTask((Task)((MenuItem)sender).Tag);
        }

        /// <summary>
        /// Adds a menu listing the engine's drives; choosing one ejects its disc. Without the
        /// "RCEngine" service there are no drives to list.
        /// </summary>
        public void AddDriveListMenuItem()
        {
            Service engineService = PluginMgr.Current.ServiceList["RCEngine"];
            // If the service is missing or returns something other than an EnginePx, engine is
            // null and no menu is added.
            EnginePx engine = (engineService != null) ? engineService.GetService(typeof(EnginePxClass)) as EnginePx : null;
            if (engine != null)
            {
                MenuItem drives = new MenuItem();
                drives.Header = "_Drives";
                // When DriveCount is 0 the loop adds nothing, but the empty Drives menu is still
                // inserted.
                for (int i = 0; i < engine.DriveCount; i++)
                {
                    DrivePx drive = engine.get_drive(i);
                    MenuItem item = new MenuItem();
                    // A string header would treat underscores as access-key markers; wrapping the
                    // text in a TextBlock and Run shows it literally.
                    item.Header = new TextBlock(new System.Windows.Documents.Run("Eject " + drive.GetDescription(PluginMgr.Current.Language)));
                    item.Tag = drive;
                    item.Click += Drive_Click;
                    drives.Items.Add(item);
                }
                // Index 1 puts the drive menu directly after the first item of _Menu. This is
                // ahead of any task menus added in the constructor.
                _Menu.Items.Insert(1, drives);
            }
        }

        private void Drive_Click(object sender, RoutedEventArgs e)
        {
            ((DrivePx)((MenuItem)sender).Tag).Eject(false);
        }

        /// <summary>
        /// Lists the recent projects each time the File menu opens.
        /// </summary>
        private void FileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // SubmenuOpened bubbles up from nested submenus such as the recent-projects list. This
            // check keeps their opening from rebuilding the list.
            if (e.OriginalSource == FileMenu)
            {
                _RecentProjects.Items.Clear();
                // A null setting just leaves the list empty.
                if (PelvaNia.Properties.Settings.Default.RecentProjects != null)
                {
                    foreach (string projectPath in PelvaNia.Properties.Settings.Default.RecentProjects)
                    {
                        MenuItem item = new MenuItem();
                        // A TextBlock header keeps underscores in the path from being read as
                        // access keys.
                        item.Header = new TextBlock(new System.Windows.Documents.Run(projectPath));
                        item.Tag = projectPath;
                        item.Click += RecentProject_Click;
                        _RecentProjects.Items.Add(item);
                    }
                }
                // The recent-projects submenu is disabled whenever it ends up empty.
                _RecentProjects.IsEnabled = _RecentProjects.Items.Count > 0;
            }
        }

        private void RecentProject_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the full path stored when the item was built.
            Main.OpenProjectFile((string)((MenuItem)sender).Tag);
        }

        private void NewProject_Click(object sender, RoutedEventArgs e)
        {
            Main.OnNewProject();
        }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            Main.OnOpenProject();
        }

        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
            Main.OnSaveProject();
        }

        private void SaveProjectAs_Click(object sender, RoutedEventArgs e)
        {
            Main.OnSaveProjectAs();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Main.Close();
        }
    }
}
