/*
 * PluginMgr discovers plug-in assemblies, rebuilds their tasks, option tasks and services, checks
 * them and keeps them in shared lists. It rebuilds them either by scanning PluginDirectory or from
 * cached information files. Before adding tasks it reads an XML configuration, picked by model
 * name, and marks matching tasks as gray launchers that open a URL instead of their own UI.
 * SelectTask sends each task to a type-specific method that reuses or creates a TaskUI, tracks it
 * in an active list and raises an event. The host handles URL building, message boxes, UI locking
 * and the settings notices through events. PluginDirectory must be set before FindPlugins, and one
 * shared instance is reached through Current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Threading;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using UTrace;
using Valletra.PluginFramework.InforDatasets;
using System.IO;
using System.Text;


namespace Valletra.PluginFramework
{
    public class PluginMgr
    {
        /// <summary>
        /// These three delegates let the host supply URLs and the device model name. When no
        /// handler is attached, CreateDownloadXmlURL and CreateLearnmoreURL return String.Empty,
        /// and FindGrayPlugins skips reading the OEM setup file.
        /// </summary>
        public delegate String CreateURLDelegate(String redirectParam);
        public delegate String CreateLearnMoreURLDelegate(String CategoryType, String redirectParam);
        public delegate String GetModelName();

        /// <summary>
        /// Each of these events is invoked as a multicast delegate. If several handlers are
        /// attached, the returned string is the one from the last handler in the invocation list.
        /// </summary>
        public event CreateURLDelegate OnCreateDownloadXmlURL;
        public event CreateLearnMoreURLDelegate OnCreateLearnmoreURL;
        /// <summary>
        /// FindGrayPlugins lowercases the returned name and compares it with the Model attributes
        /// in the OEM setup file. The value "none" stops it from recording the name in the
        /// ProductModel file.
        /// </summary>
        public event GetModelName OnGetModelName;

        /// <summary>
        /// GetLanguageName uses GetSystemDefaultLCID only when the OS major version is below 6.
        /// Otherwise it uses the current UI culture.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetSystemDefaultLCID();

        //Get spesific folder location
        [DllImport("shell32.dll")]
        public static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);
        /// <summary>
        /// SHGetFolderLocation returns a PIDL allocated by the shell. FindGrayPlugins turns it into
        /// a path with SHGetPathFromIDList and then must free it with Marshal.FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);
        /// <summary>
        /// Forwards the redirect parameter to OnCreateDownloadXmlURL. FindGrayPlugins calls this
        /// with the plug-in configuration version to build the query it passes to the download
        /// helper process.
        /// </summary>
        public string CreateDownloadXmlURL(string redirectParam) 
        {
            String url = String.Empty;
            if (OnCreateDownloadXmlURL != null) 
            {
                url = OnCreateDownloadXmlURL(redirectParam);
            }

            return url;
        }
        /// <summary>
        /// FindGrayPlugins uses this to build each gray task's GrayURL from its CategoryKey and
        /// tpid. An empty result leaves the task with an empty GrayURL, and SelectEmbeddedTask then
        /// does not launch it.
        /// </summary>
        public string CreateLearnmoreURL(string CategoryType, string redirectParam) 
        {
            String url = String.Empty;
            if (OnCreateLearnmoreURL != null)
            {
                url = OnCreateLearnmoreURL(CategoryType,redirectParam);
            }
            return url;
        }
        /// <summary>
        /// ConfigFileName is looked for in two places: first in the per-machine folder built from
        /// CompanyName and ProductName under common application data, then in PluginDirectory.
        /// OemSetupName is looked for only in PluginDirectory.
        /// </summary>
        private String ConfigFileName = "GrayPluginConfig.xml";
        private String OemSetupName = "OEMSetup.xml";
        /// <summary>
        /// FindGrayPlugins combines these two names into a two-level folder under common
        /// application data. It creates the folder when it is missing.
        /// </summary>
        private String CompanyName = "Cyrofen";
        private String ProductName = "RxCentral5";
        /// <summary>
        /// The name of the registry key from where plug-ins are loaded.
        /// </summary>
        private String _PluginRegistryKey = String.Empty;

        /// <summary>
        /// Backing store for Current. It stays null until the first lookup in the application
        /// resources finds an instance.
        /// </summary>
        private static PluginMgr _PluginMgr;
        /// <summary>
        /// _PluginInfor reads the cached plug-in and icon information files.
        /// ValidatePluginInfoFile, FindPlugins and AddPluginFromInforFile replace it. GetPluginKey,
        /// ReloadPlugin and LoadServicePluginAssembly create it when they find it null.
        /// </summary>
        private PluginInformation _PluginInfor;

        /// <summary>
        /// Creates every collection empty so the manager can be used before FindPlugins runs.
        /// _CategoryListView wraps _CategoryList, so it has to be built after that list exists.
        /// </summary>
        public PluginMgr()
        {
            _TaskList = new Tasks();
            _OptionTaskList = new Tasks();
            _PluginList = new List<Plugin>();
            _CategoryList = new Categories();
            _ActiveTaskUIList = new TaskUIs();
            _ServiceList = new Services();
            _ActiveOptionUIList = new TaskUIs();
            _ActiveMenuUIList = new TaskUIs();
            _GuidePageUIList = new TaskUIs();
            _ReadOnlySettings = new SortedDictionary<String, IReadOnlySettings>();
            _CategoryListView = new CollectionView(_CategoryList);
            _FileAssociations = new FileAssociations();
            CategoryHtmlList = new List<GuideSetting>();
        }
        /// <summary>
        /// GuideSetting holds one GuidePageList/Page entry whose ShowHtml attribute is "true".
        /// SelectGuidePageTask copies FullTypeName and OffilePage onto a guide page task whose
        /// CategoryKey equals CategoryName.
        /// </summary>
        class GuideSetting
        {
            public String CategoryName;
            public String OffilePage;
            public String FullTypeName;
        }
        /// <summary>
        /// Each FindGrayPlugins call appends to this list and nothing here empties it, so entries
        /// pile up across calls. SelectGuidePageTask uses the first entry whose category matches.
        /// </summary>
        List<GuideSetting> CategoryHtmlList;

        /// <summary>
        /// Delegate for querying whether a task's associated content is ready to be displayed.
        /// </summary>
        public delegate Boolean QueryTaskSelectedDelegate(Task taskSelected);
        /// <summary>
        /// Event that fires when a TaskUI is being loaded.
        /// </summary>
        public event QueryTaskSelectedDelegate OnQueryTaskSelect;
        /// <summary>
        /// OnTaskSelected is raised by SelectEmbeddedTask and SelectContentTask, and only when a
        /// TaskUI was found or created.
        /// </summary>
        public delegate void TaskSelectedDelegate(TaskUI taskUISelected);
        public event TaskSelectedDelegate OnTaskSelected;
        /// <summary>
        /// OnOptionTaskSelected is raised by SelectOptionTask, and only when a TaskUI is available.
        /// </summary>
        public delegate void OptionTaskSelectedDelegate(TaskUI taskUISelected);
        public event OptionTaskSelectedDelegate OnOptionTaskSelected;
        /// <summary>
        /// OnMenuTaskSelected is raised after the menu task's Initialize, Execute and Cleanup have
        /// run. The menu task has no TaskUI.
        /// </summary>
        public delegate void MenuTaskSelectedDelegate(MenuTask menuTask);
        public event MenuTaskSelectedDelegate OnMenuTaskSelected;
        /// <summary>
        /// OnGuidePageTaskSelected is raised by SelectGuidePageTask whenever it returns a non-null
        /// TaskUI, whether reused or new.
        /// </summary>
        public delegate void GuidePageTaskSelectedDelegate(TaskUI taskSelected);
        public event GuidePageTaskSelectedDelegate OnGuidePageTaskSelected;
        /// <summary>
        /// For a LauncherTask that is not matched by an earlier type test, SelectTask starts
        /// nothing itself. It only raises this event, and the host does the launching.
        /// </summary>
        public delegate void LauncherTaskSelectedDelegate(LauncherTask taskSelected);
        public event LauncherTaskSelectedDelegate OnLauncherTaskSelected;
        /// <summary>
        /// OnEmbeddedTaskUIPreCreate is raised just before TaskUI.CreateUI for an embedded task
        /// that needs a new UI. It is not raised when an OnlyOnce UI is reused.
        /// </summary>
        public delegate void EmbeddedTaskUIPreCreateDelegate(EmbeddedTask taskItem);
        public event EmbeddedTaskUIPreCreateDelegate OnEmbeddedTaskUIPreCreate;



        /// <summary>
        /// Event to notify OpenCloud of a plug-in load.
        /// </summary>
        public delegate void PluginLoadingDelegate(String pluginLoaded);
        /// <summary>
        /// OnPluginLoading is raised at the very start of AddPlugin with the plug-in's DisplayName.
        /// This happens before any check, so it also fires for plug-ins that are then skipped.
        /// </summary>
        public event PluginLoadingDelegate OnPluginLoading;
        //event for reporting task loading to OpenCloud
        public delegate void TaskLoadingDelegate(String taskLoaded);
        /// <summary>
        /// OnTaskLoading is raised once for each accepted task, once for each option task and once
        /// for each service. For a service it gets the service's ToString() text.
        /// </summary>
        public event TaskLoadingDelegate OnTaskLoading;
        /// <summary>
        /// OnEmbeddedTaskUIPostCreate is raised after a creation attempt. It receives null when
        /// CreateUI threw or returned null.
        /// </summary>
        public delegate void EmbeddedTaskUIPostCreateDelegate(TaskUI taskUI);
        public event EmbeddedTaskUIPostCreateDelegate OnEmbeddedTaskUIPostCreate;
        /// <summary>
        /// TaskUIPropertyChangedHandler raises this when a tracked TaskUI reports a change to its
        /// "TaskCursor" property.
        /// </summary>
        public delegate void TaskAreaCursorChangeDelegate(TaskUI taskItem);
        public event TaskAreaCursorChangeDelegate OnTaskAreaCursorChange;
        public delegate void CategorySelectedDelegate(Category categorySelected);
        public event CategorySelectedDelegate OnCategorySelected;

        /// <summary>
        /// OnPluginsSearched is raised once at the end of FindPlugins, on both the
        /// cached-information path and the scan path. It is raised even when PluginDirectory does
        /// not exist.
        /// </summary>
        public delegate void PluginsSearchedDelegate();
        public event PluginsSearchedDelegate OnPluginsSearched;

        //event for reporting "Needs Attention" to OpenCloud
        public delegate void TaskNeedsAttentionDelegate(TaskUI taskUI, Boolean needsAttention);
        /// <summary>
        /// TaskUIPropertyChangedHandler raises this with the TaskUI's current NeedsAttention value
        /// whenever that property changes.
        /// </summary>
        public event TaskNeedsAttentionDelegate OnTaskNeedsAttention;

        //event for reporting animation setting changed to OpenCloud
        public delegate void EnableAnimationsDelegate(Boolean bEnabled);
        public event EnableAnimationsDelegate OnEnableAnimations;
        //event for reporting touchpoints setting changed to OpenCloud
        public delegate void EnableTouchPointsDelegate(Boolean bEnabled);
        public event EnableTouchPointsDelegate OnEnableTouchPoints;
        //event for reporting online categories setting changed to OpenCloud
        public delegate void EnableOnlineCategoryDelegate(Boolean bEnabled);
        public event EnableOnlineCategoryDelegate OnEnableOnlineCategory;
        /// <summary>
        /// When _VLPDisableOnline is true, the EnableTouchPoints and EnableOnlineCategory setters
        /// store false whatever they are given. Changing this flag does not recompute values that
        /// were already stored.
        /// </summary>
        private Boolean _VLPDisableOnline = false;
        public Boolean VLPDisableOnline
        {
            get
            {
                return _VLPDisableOnline;
            }
            set
            {
                _VLPDisableOnline = value;
            }
        }
        private Boolean _EnableAnimations = true;
        /// <summary>
        /// The setter raises OnEnableAnimations on every assignment, even when the value has not
        /// changed.
        /// </summary>
        public Boolean EnableAnimations
        {
            get
            {
                return _EnableAnimations;
            }
            set
            {
                _EnableAnimations = value;

                //fire event to notify OpenCloud
                if (OnEnableAnimations != null)
                {
                    this.OnEnableAnimations(_EnableAnimations);
                }
            }
        }
        private Boolean _EnableTouchPoints = true;
        public Boolean EnableTouchPoints
        {
            get
            {
                return _EnableTouchPoints;
            }
            set
            {
                // Example: with VLPDisableOnline true, assigning true stores false and the event
                // reports false. With VLPDisableOnline false, the value is stored as given.
                _EnableTouchPoints = (VLPDisableOnline == true) ? false : value;

                //fire event to notify OpenCloud
                if (OnEnableTouchPoints != null)
                {
                    this.OnEnableTouchPoints(_EnableTouchPoints);
                }
            }
        }
        private Boolean _EnableOnlineCategory = true;
        public Boolean EnableOnlineCategory
        {
            get
            {
                return _EnableOnlineCategory;
            }
            set
            {
                // Works like EnableTouchPoints. The stored value, not the requested one, is what
                // goes to OnEnableOnlineCategory.
                _EnableOnlineCategory = (VLPDisableOnline == true) ? false : value;

                //fire event to notify OpenCloud
                if (OnEnableOnlineCategory != null)
                {
                    this.OnEnableOnlineCategory(_EnableOnlineCategory);
                }
            }
        }

        /// <summary>
        /// _GoToErase is recomputed on every SelectTask(Task) call: it is true only when the
        /// selected task's key equals one fixed key string. The public setter can also change it
        /// directly.
        /// </summary>
        private Boolean _GoToErase = false;
        public Boolean GoToErase
        {
            get
            {
                return _GoToErase;
            }
            set
            {
                _GoToErase = value;
            }
        }

        /// <summary>
        /// _GoToFinalize follows the same rule as _GoToErase, against a second fixed key. Each
        /// selection resets it.
        /// </summary>
        private Boolean _GoToFinalize = false;
        public Boolean GoToFinalize
        {
            get
            {
                return _GoToFinalize;
            }
            set
            {
                _GoToFinalize = value;
            }
        }

        private Categories _CategoryList;
        public Categories CategoryList
        {
            get
            {
                return _CategoryList;
            }
        }

        /// <summary>
        /// _CategoryListView is a WPF CollectionView over _CategoryList, created once in the
        /// constructor. It reflects the same category instances.
        /// </summary>
        private CollectionView _CategoryListView;
        public CollectionView CategoryListView
        {
            get
            {
                return _CategoryListView;
            }
        }

        /// <summary>
        /// _TaskList holds the tasks accepted by AddPlugin. AddPlugin indexes it by key and treats
        /// a null result as "no task with that key".
        /// </summary>
        private Tasks _TaskList;
        public Tasks TaskList
        {
            get
            {
                return _TaskList;
            }
        }

        /// <summary>
        /// _OptionTaskList holds option tasks from every added plug-in. AddPlugin adds them without
        /// the checks applied to normal tasks.
        /// </summary>
        private Tasks _OptionTaskList;
        public Tasks OptionTaskList
        {
            get
            {
                return _OptionTaskList;
            }
        }

        /// <summary>
        /// StartupServices, StartupService and StopServices work over _ServiceList. ReloadPlugin
        /// removes the old plug-in's services from it before adding the reloaded ones.
        /// </summary>
        private Services _ServiceList;
        public Services ServiceList
        {
            get
            {
                return _ServiceList;
            }
        }

        /// <summary>
        /// _PluginList holds every plug-in that passed AddPlugin's key check, even if all of its
        /// tasks were rejected. GetPluginByTaskKey and ReloadPlugin search it by Key.
        /// </summary>
        private List<Plugin> _PluginList;
        public List<Plugin> PluginList
        {
            get
            {
                return _PluginList;
            }
        }
        /// <summary>
        /// Returns the list of tasks that have made UI active.
        /// </summary>
        private TaskUIs _ActiveTaskUIList;
        /// <summary>
        /// Embedded and content task UIs land here. Each one is subscribed to
        /// TaskUIPropertyChangedHandler, and UnselectTask takes it out and unsubscribes it.
        /// </summary>
        public TaskUIs ActiveTaskUIList
        {
            get
            {
                return _ActiveTaskUIList;
            }
        }

        /// <summary>
        /// Returns the list of tasks that have made UI active, specifically option tasks
        /// </summary>
        private TaskUIs _ActiveOptionUIList;
        /// <summary>
        /// SelectOptionTask fills this list. SaveSettings and RestoreDefaultSettings() walk it to
        /// reach the settings callbacks of option pages that have been opened.
        /// </summary>
        public TaskUIs ActiveOptionTaskUIList
        {
            get
            {
                return _ActiveOptionUIList;
            }
        }

        private TaskUIs _ActiveMenuUIList;

        /// <summary>
        /// Guide page UIs are kept apart from the active task list, so UnselectTask never removes
        /// them. SelectGuidePageTask reuses them by task.
        /// </summary>
        private TaskUIs _GuidePageUIList;
        public TaskUIs GuidePageTaskUIList
        {
            get
            {
                return _GuidePageUIList;
            }
        }

        /// <summary>
        /// Maps all the file associations for all plugins and tasks.
        /// </summary>
        private FileAssociations _FileAssociations;
        /// <summary>
        /// For each accepted task, AddPlugin sets every FileAssociation's TaskKey and adds it to
        /// _FileAssociations. A false return from Add is only logged.
        /// </summary>
        public FileAssociations FileAssociations
        {
            get
            {
                return _FileAssociations;
            }
        }

        /// <summary>
        /// The host must put the shared instance into Application.Current.Resources under this key
        /// before anything reads Current.
        /// </summary>
        public static readonly string PluginMgrKey = "__PluginMgr__";
        /// <summary>
        /// Current looks up the application resources until it gets a non-null PluginMgr, then
        /// caches it. If the resource is missing or of another type, it returns null and tries
        /// again on the next read.
        /// </summary>
        public static PluginMgr Current
        {
            get
            {
                if (_PluginMgr == null)
                {
                    _PluginMgr = System.Windows.Application.Current.Resources[PluginMgrKey] as PluginMgr;
                }

                return _PluginMgr;
            }
        }

        /// <summary>
        /// Language comes from the calling thread's UI culture. GetLanguageName, which
        /// FindGrayPlugins uses, can read the system default LCID instead, so the two may differ.
        /// </summary>
        public string Language
        {
            get { return Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName; }
        }

        /// <summary>
        /// ReadOnlySettings are specialized settings provided by select plug-ins.
        /// </summary>
        private SortedDictionary<String, IReadOnlySettings> _ReadOnlySettings;
        /// <summary>
        /// Accessor to ReadOnlySettings.
        /// </summary>
        public SortedDictionary<String, IReadOnlySettings> ReadOnlySettings
        {
            // The dictionary is keyed by plug-in key. AddPlugin adds entries, ReloadPlugin removes
            // them, and LoadServicePluginAssembly adds one when first needed. SortedDictionary.Add
            // throws on a key that is already present.
            get { return _ReadOnlySettings; }
        }

        /// <summary>
        /// This method causes a TaskUI object to query for content display permission.
        /// </summary>
        /// <param name="taskItem">A task that maps to a TaskUI.</param>
        /// <returns>The TaskUI that owns the content.</returns>
        public TaskUI SelectTask(Task taskItem)
        {
            // taskItem must be non-null here because its Key is read at once. Both flags are
            // overwritten on every call, so selecting any other task clears them. String.Compare
            // here is case-sensitive.
            String Key = taskItem.Key.ToString();
            if (String.Compare(Key, "449C3C1A-1A04-49d2-A69F-4A53A4D8F199") == 0)
            {
                _GoToErase = true;
            }
            else
            {
                _GoToErase = false;
            }

            if (String.Compare(Key, "AC85E5AE-AEAC-43c3-9E2F-4767E858E21C") == 0)
            {
                _GoToFinalize = true;
            }
            else
            {
                _GoToFinalize = false;
            }
            // Forwards with a null parameter, which is what Initialize receives for menu tasks
            // selected this way.
            return this.SelectTask(taskItem, null);
        }
        /// <summary>
        /// Sends the task to the handler for its type. It returns the TaskUI that was created or
        /// reused, or null for menu and launcher tasks, for rejected selections and for failed UI
        /// creation.
        /// </summary>
        public TaskUI SelectTask(Task taskItem ,Object parameter)
        {
            TaskUI selectedTaskUI = null;

            // By default, any non-null task is loaded.
            Boolean loadTask = !(taskItem == null);

            // When a handler is attached, its answer replaces the null check entirely.
            if (OnQueryTaskSelect != null)
            {
                loadTask = OnQueryTaskSelect(taskItem);
            }

            if (loadTask)
            {
                // The type tests run in a fixed order, so a task that passes an earlier test never
                // reaches a later branch. The existing comment notes why LauncherTask is tested
                // last.
                if (taskItem is EmbeddedTask)
                {
                    selectedTaskUI = SelectEmbeddedTask(taskItem as EmbeddedTask, parameter);
                }
                else if (taskItem is OptionTask)
                {
                    selectedTaskUI = SelectOptionTask(taskItem as OptionTask, parameter);
                }

                else if (taskItem is MenuTask)
                {
                    SelectMenuTask(taskItem as MenuTask, parameter);
                }
                else if (taskItem is GuidePageTask)
                {
                    selectedTaskUI = SelectGuidePageTask(taskItem as GuidePageTask, parameter);
                }
                else if (taskItem is ContentTask)
                {
                    selectedTaskUI = SelectContentTask(taskItem as ContentTask, parameter);
                }
                else if (taskItem is LauncherTask) // LauncherTask has to come last because of inheritance
                {
                    if (OnLauncherTaskSelected != null)
                    {
                        OnLauncherTaskSelected(taskItem as LauncherTask);
                    }
                }

                // Run statistics are updated for every loaded task that is not a gray launcher,
                // even if its UI could not be created. Example: RunCount 3 becomes 4 and
                // LastRunTime becomes the current local time.
                if (taskItem.IsGrayLauncher == false)
                {
                    taskItem.LastRunTime = DateTime.Now;
                    taskItem.RunCount = taskItem.RunCount + 1;
                }
            }
            return selectedTaskUI;
        }

        /// <summary>
        /// Embedded, content and guide page selection attach this handler to each TaskUI they
        /// create. It forwards only two property names to host events. Being protected virtual, a
        /// subclass can change that mapping.
        /// </summary>
        protected virtual void TaskUIPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            TaskUI taskUI = sender as TaskUI;
            if (e.PropertyName == "NeedsAttention")
            {
                //fire event to notify OpenCloud
                if (OnTaskNeedsAttention != null)
                {
                    this.OnTaskNeedsAttention(taskUI, taskUI.NeedsAttention);
                }
            }
            else if (e.PropertyName == "TaskCursor")
            {
                //fire event to notify OpenCloud
                if (OnTaskAreaCursorChange != null)
                {
                    this.OnTaskAreaCursorChange(taskUI);
                }
            }
        }

        /// <summary>
        /// UnselectTask acts only on the active task list and returns false otherwise. Guide page
        /// and option UIs are never found there, so for them it always returns false.
        /// </summary>
        public Boolean UnselectTask(TaskUI taskUIItem)
        {
            Boolean unSelected = false;

            if (this._ActiveTaskUIList.Contains(taskUIItem))
            {
                // A delegate built from the same instance method on the same target compares equal
                // to the one added at selection, so this -= removes that subscription.
                taskUIItem.PropertyChanged -= new PropertyChangedEventHandler(TaskUIPropertyChangedHandler);
                this._ActiveTaskUIList.Remove(taskUIItem);
                unSelected = true;
            }

            return unSelected;
        }

        /// <summary>
        /// StartupServices starts only the services whose StartupKind equals startKind.
        /// OnServicesStarted is raised even when no service matched.
        /// </summary>
        public void StartupServices(StartupKind startKind)
        {
            foreach (Service serviceItem in this.ServiceList)
            {
                if (serviceItem.StartupKind == startKind)
                {
                    serviceItem.Start();
                }
            }
            if (OnServicesStarted != null)
            {
                OnServicesStarted(startKind);
            }
        }

        /// <summary>
        /// StartupService starts the first service whose Key matches, whatever its own StartupKind.
        /// startKind is only passed on to OnServicesStarted, which is raised even if no key
        /// matched.
        /// </summary>
        public void StartupService(String serviceKey, StartupKind startKind)
        {
            foreach (Service serviceItem in this.ServiceList)
            {
                if (serviceItem.Key == serviceKey)
                {
                    serviceItem.Start();
                    break;
                }
            }
            if (OnServicesStarted != null)
            {
                OnServicesStarted(startKind);
            }
        }

        /// <summary>
        /// Delegate for notification of plugin manager services being started.
        /// </summary>
        public delegate void ServicesStartedDelegate(StartupKind startupKind);
        public event ServicesStartedDelegate OnServicesStarted;
        public delegate void ServicesStoppedDelegate();
        public event ServicesStoppedDelegate OnServicesStopped;

        /// <summary>
        /// StopServices calls Stop only on services that report IsStarted, logging each one.
        /// OnServicesStopped is raised after the loop.
        /// </summary>
        public void StopServices()
        {
            foreach (Service serviceItem in this.ServiceList)
            {
                if (serviceItem.IsStarted)
                {
                    TraceOut.Info("Stopping service " + serviceItem.ClassName);
                    serviceItem.Stop();
                }
            }
            if (OnServicesStopped != null)
            {
                OnServicesStopped();
            }
        }

        /// <summary>
        /// SaveSettings runs in two passes. It first calls OnSave on each opened option UI that
        /// implements ISettingsCallback, then calls Save on every plug-in that implements
        /// ISettingsProvider. A failure in either pass is logged, and the loop goes on.
        /// </summary>
        public void SaveSettings()
        {
            foreach (TaskUI taskUIItem in this._ActiveOptionUIList)
            {
                ISettingsCallback taskSettingsCallback = taskUIItem as ISettingsCallback;
                if (taskSettingsCallback != null)
                {
                    try
                    {
                        TraceOut.Info("Saving settings for " + taskUIItem.TaskInfo.DisplayName);
                        taskSettingsCallback.OnSave();
                    }
                    catch (Exception ex)
                    {
                        TraceOut.Error(ex);
                    }
                }
            }
            foreach (Plugin plugin in PluginList)
            {
                ISettingsProvider pluginSetting = plugin as ISettingsProvider;
                if (pluginSetting != null)
                {
                    try
                    {
                        pluginSetting.Settings.Save();
                    }
                    catch (Exception ex)
                    {
                        TraceOut.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// ReloadSettings reloads every ISettingsProvider plug-in's settings. Every exception is
        /// swallowed without logging, as the comment below explains for read-only settings.
        /// </summary>
        public void ReloadSettings()
        {
            foreach (Plugin plugin in PluginList)
            {
                ISettingsProvider pluginSetting = plugin as ISettingsProvider;
                if (pluginSetting != null)
                {
                    // avoid exception from reloading read-only settings
                    try
                    {
                        pluginSetting.Settings.Reload();
                    }
                    catch { }
                }

            }
        }

        /// <summary>
        /// Only option pages that have been opened, and so are in _ActiveOptionUIList, get
        /// OnRestoreDefaults. Plug-in settings objects are not reset by this overload.
        /// </summary>
        public void RestoreDefaultSettings()
        {
            foreach (TaskUI taskUIItem in this._ActiveOptionUIList)
            {
                ISettingsCallback taskSettingsCallback = taskUIItem as ISettingsCallback;
                if (taskSettingsCallback != null)
                {
                    try
                    {
                        taskSettingsCallback.OnRestoreDefaults();
                    }
                    catch (Exception ex)
                    {
                        TraceOut.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// This overload resets each property in settings.Properties to its declared default by
        /// reflection. It finds the same-named public property on the runtime type and converts the
        /// default text with that property type's TypeConverter. Example: an int setting with
        /// default "5" gets 5 through its setter. A failing property is logged, and the loop goes
        /// on.
        /// </summary>
        public void RestoreDefaultSettings(System.Configuration.ApplicationSettingsBase settings)
        {
            try
            {
                Type t = settings.GetType();
                if (t != null)
                {
                    SettingsPropertyCollection properties = settings.Properties;
                    foreach (SettingsProperty prop in properties)
                    {
                        System.ComponentModel.TypeConverter converter = TypeDescriptor.GetConverter(prop.PropertyType);
                        PropertyInfo pi = t.GetProperty(prop.Name);
                        if (pi != null)
                        {
                            try
                            {
                                // A null default is written as null.
                                if (prop.DefaultValue == null)
                                {
                                    pi.SetValue(settings, null, null);
                                }
                                else
                                {
                                    // The cast expects DefaultValue to be a string. Any conversion
                                    // or cast failure falls into the inner catch and only skips
                                    // this property.
                                    pi.SetValue(settings, converter.ConvertFromString((string)prop.DefaultValue), null);
                                }
                            }
                            catch
                            {
                                TraceOut.Error("Failed to restore default settings for : {0}", settings.ToString());
                            }
                        }
                    }
                }
            }
            catch
            {
                TraceOut.Error("Failed to restore default settings for : {0}", settings.ToString());
            }
        }

        /// <summary>
        /// PluginDirectory must be set before FindPlugins, FindGrayPlugins and the assembly lookups
        /// that use it. Where a file is not found in it, the code also tries the parent folder,
        /// taken as the text before the last backslash.
        /// </summary>
        private String _PluginDirectory;
        public String PluginDirectory
        {
            get
            {
                return _PluginDirectory;
            }
            set
            {
                _PluginDirectory = value;
            }
        }
        /// <summary>
        /// FindPlugins() is the same as FindPlugins(false, false): a full directory scan that
        /// neither reads nor writes the information files.
        /// </summary>
        public void FindPlugins()
        {
            FindPlugins(false, false);
        }

        /// <summary>
        /// ValidatePluginInfoFile returns true only if four things hold. Both information files
        /// exist, and the success tag is present. The plug-in DLL names match the recorded names.
        /// Each DLL's FileVersion, trimmed, equals the recorded version, compared without case.
        /// Example: A.dll and B.dll on disk with A and B recorded at matching versions gives true,
        /// but adding C.dll makes the counts 3 and 2, which gives false.
        /// </summary>
        private Boolean ValidatePluginInfoFile(String pluginsInfoFile, String iconsInfoFile)
        {
            Boolean isSuccess = true;
            if (!File.Exists(pluginsInfoFile) || !File.Exists(iconsInfoFile))
            {
                isSuccess = false;
                return isSuccess;
            }
            // As a side effect, this replaces _PluginInfor, which FindPlugins then replaces again.
            _PluginInfor = new PluginInformation();
            if (!_PluginInfor.IsSuccessWriteInfoFile())
            {
                isSuccess = false;
                return isSuccess;
            }
            List<String> pluginFilesName = GetPluginFilesInPluginDirectory();
            List<String> pluginNamesInPluginFiles = new List<string>();
            List<String> pluginNamesInInforFile = _PluginInfor.GetPluginNames();
            foreach (String file in pluginFilesName)
            {
                pluginNamesInPluginFiles.Add(Path.GetFileNameWithoutExtension(file));
            }
            // The count test catches extra or missing files. The containment test then catches a
            // renamed file when the counts are equal.
            if (pluginNamesInInforFile.Count != pluginNamesInPluginFiles.Count)
            {
                isSuccess = false;
                return isSuccess;
            }
            else
            {
                foreach (String pluginName in pluginNamesInInforFile)
                {
                    if (!pluginNamesInPluginFiles.Contains(pluginName))
                    {
                        isSuccess = false;
                        break;
                    }
                }
                if (isSuccess)
                {
                    String sPluginName = String.Empty;
                    String sPluginVersion = String.Empty;

                    // Versions are checked per file, and the first mismatch ends the loop with
                    // false.
                    foreach (String file in pluginFilesName)
                    {
                        sPluginName = Path.GetFileNameWithoutExtension(file);
                        sPluginVersion = _PluginInfor.GetPluginVersion(sPluginName);
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                        if (String.Compare(fileVersionInfo.FileVersion.Trim(), sPluginVersion, true) != 0)
                        {
                            isSuccess = false;
                            break;
                        }
                    }
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// GetPluginFilesInPluginDirectory returns the full paths of top-level DLLs in
        /// PluginDirectory, leaving out helper libraries. It returns an empty list when the
        /// directory does not exist.
        /// </summary>
        private List<String> GetPluginFilesInPluginDirectory()
        {
            List<String> listOfPluginFiles = new List<String>();
            if (Directory.Exists(PluginDirectory))
            {
                String[] strArrayOfPluginFiles = Directory.GetFiles(PluginDirectory, "*.dll", SearchOption.TopDirectoryOnly);
                List<String> listOfExceptFilesName = new List<String>();
                listOfExceptFilesName.Add(@"AP_WMADRM.dll");
                listOfExceptFilesName.Add(@"RcEngine4.NET.dll");
                listOfExceptFilesName.Add(@"DiscGalleryEngine.dll");
                bool isExceptFile = false;
                foreach (String fileFullName in strArrayOfPluginFiles)
                {
                    isExceptFile = false;
                    String fileName = Path.GetFileName(fileFullName);
                    // There are three name tests with different case rules. Example:
                    // "Interop.X.dll" and "interop.x.dll" are both skipped, "XRes.dll" is skipped,
                    // but "Xres.dll" is kept because the "Res.dll" test is case-sensitive.
                    // "XRESOURCES.dll" is skipped because that test ignores case.
                    if (fileName.StartsWith(@"Interop.", true, null) ||
                        fileName.EndsWith(@"Res.dll", false, null) ||
                        fileName.EndsWith(@"Resources.dll", true, null))
                    {
                        isExceptFile = true;
                    }
                    if (!isExceptFile)
                    {
                        // Exact names are compared without case against the three fixed entries
                        // above.
                        foreach (String fileProtiedName in listOfExceptFilesName)
                        {
                            if (String.Compare(fileName, fileProtiedName, true) == 0)
                            {
                                isExceptFile = true;
                                break;
                            }
                        }
                    }
                    if (!isExceptFile)
                    {
                        listOfPluginFiles.Add(fileFullName);
                    }
                    else
                    {
                        TraceOut.Info("Skipping dll in plugin directory (doesn't look like a plugin): {0}", fileName);
                    }
                }
            }
            return listOfPluginFiles;
        }

        /// <summary>
        /// CheckPluginIsGray marks each of the plug-in's TaskItems whose Key equals a gray list
        /// task's Key. It copies over the gray fields, removes the task from the frequent list and
        /// hides it when flagged unavailable. OptionItems are not checked, and a null plug-in is
        /// ignored, so callers may pass Plugin.Load results unchecked.
        /// </summary>
        private void CheckPluginIsGray(Plugin newPlugin, List<Task> Infolist)
        {
            if (newPlugin != null)
            {
                // search all the task infor for same task keys, if exist the task is gray launcher
                foreach (Task task in newPlugin.TaskItems)
                {
                    // Keys are compared with ==, so the match is ordinal and case-sensitive.
                    Task foundTask = Infolist.Find((Task tt) => { return tt.Key == task.Key; });
                    if (foundTask != null)
                    {
                        task.IsGrayLauncher = true;
                        task.GrayURL = foundTask.GrayURL;
                        task.ShowInFrequentTasksList = false;
                        task.PopupText = foundTask.PopupText;
                        task.LearnMoreText = foundTask.LearnMoreText;
                        task.bUnavailable = foundTask.bUnavailable;
                        if (foundTask.bUnavailable)
                        {
                            task.State = Task.TaskState.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// FindGrayPlugins builds the list of gray launcher tasks from an XML configuration. It
        /// picks the cached copy under common application data, otherwise the model-specific file
        /// named by the OEM setup file, otherwise ConfigFileName in PluginDirectory. The same parse
        /// also fills CategoryHtmlList and sets the task texts. It finally starts a download helper
        /// aimed at the cached path, and returns an empty list when no file was usable.
        /// </summary>
        public List<Task> FindGrayPlugins()
        {
            List<Task> GrayList = new List<Task>();
            Boolean bConfigFileIsExist = false;
            Boolean bIsFileMatchModel = false;
            // Gets the common application data directory.
            IntPtr pidltype;

            // 35 is the folder ID for the common application data directory, as the comment above
            // states.
            int CSIDL_COMMON_APPDATA = 35;
            SHGetFolderLocation(IntPtr.Zero, CSIDL_COMMON_APPDATA, IntPtr.Zero, 0, out pidltype);
            StringBuilder sb = new StringBuilder(256);
            SHGetPathFromIDList(pidltype, sb);
            // The PIDL must be freed once the path has been copied out, and it is not used after
            // this.
            Marshal.FreeCoTaskMem(pidltype);

            // strFilePath is always the cached configuration path under common application data,
            // even before the folders exist. It is also the target path passed to the download
            // helper at the end.
            String strPath = Path.Combine(sb.ToString(), CompanyName);
            String strFilePath = Path.Combine(strPath, ProductName);
            strFilePath = Path.Combine(strFilePath, ConfigFileName);

            // These branches make sure both folder levels exist. bConfigFileIsExist is set only
            // when both already existed and the cached file is present.
            if (Directory.Exists(strPath))
            {
                strPath = Path.Combine(strPath, ProductName);
                if (Directory.Exists(strPath))
                {
                    if (File.Exists(strFilePath))
                    {
                        bConfigFileIsExist = true;
                    }
                }
                else
                {
                    Directory.CreateDirectory(strPath);
                }
            }
            else
            {
                Directory.CreateDirectory(strPath);
                strPath = Path.Combine(strPath, ProductName);
                Directory.CreateDirectory(strPath);
            }

            String strXMLPath = strFilePath;

            // The PluginDirectory files are consulted only when there is no cached configuration.
            if (!bConfigFileIsExist && Directory.Exists(PluginDirectory))
            {
                strXMLPath = Path.Combine(PluginDirectory, OemSetupName);
                if (File.Exists(strXMLPath) && OnGetModelName != null)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, XmlDocument does not fetch external resources such as
                        // DTDs while loading.
                        doc.XmlResolver = null;
                        doc.Load(strXMLPath);
                        XmlNodeList nodeList = doc.SelectNodes("/root/item");
                        // The model name is lowercased once, and each Model attribute is
                        // lowercased too, so the matching below ignores case.
                        String modelName = OnGetModelName().ToLower();
                        //Record down product model name into ProductModel file 
                        if (modelName != "none")
                        {
                            // The ProductModel file is created only if it is not there yet, so the
                            // first recorded model name stays.
                            String modelPath = Path.Combine(strPath, "ProductModel");
                            if (!File.Exists(modelPath))
                            {
                                FileStream fStream = new FileStream(modelPath, System.IO.FileMode.Create);
                                if (fStream != null)
                                {
                                    StreamWriter sr = new StreamWriter(fStream);
                                    if (sr != null)
                                    {
                                        sr.WriteLine(modelName);
                                        sr.Flush();   //flush to file
                                        sr.Close();
                                    }
                                    fStream.Close();
                                }
                            }

                        }

                        TraceOut.Info(modelName);
                        foreach (XmlElement node in nodeList)
                        {
                            String sModelName = node.GetAttribute("Model").ToLower();
                            TraceOut.Info("OEMSetup item Model {0} \n", sModelName);

                            // An item matches when the model name starts or ends with its Model
                            // value. Example: model "ab-100x" matches "ab" and "100x" but not
                            // "b-1". An empty Model attribute matches any name. The first match
                            // ends the loop, and if its Config file is missing, no later item is
                            // tried.
                            if (modelName.StartsWith(sModelName) || modelName.EndsWith(sModelName))
                            {
                                String sConfigName = node.GetAttribute("Config");
                                String sfile = Path.Combine(PluginDirectory, sConfigName);
                                TraceOut.Info("Config xml file path {0} \n", sfile);

                                if (!File.Exists(sfile))
                                {
                                    break;
                                }
                                else
                                {
                                    strXMLPath = sfile;
                                    bIsFileMatchModel = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceOut.Info("Read file error {0} \n", ex.ToString());
                    }
                }
                // If no model-specific file was chosen, ConfigFileName in PluginDirectory is the
                // last fallback.
                if (!bIsFileMatchModel)
                {
                    String sfile = Path.Combine(PluginDirectory, ConfigFileName);
                    if (File.Exists(sfile))
                    {
                        strXMLPath = sfile;
                        bIsFileMatchModel = true;
                    }
                }

            }

            String sgpluginVersion = "1.0.0.0";

            if (bConfigFileIsExist || bIsFileMatchModel)
            {
                TraceOut.Info("Current XML file Path: {0} \n", strXMLPath);
                try
                {
                    String sTaskKey;
                    String sFeature;
                    Boolean bUnavailable;
                    // The lowercased three-letter language name, for example "enu", picks both the
                    // local HTML page folder and the languagelist node.
                    String sLanguage = GetLanguageName().ToLower();

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(strXMLPath);

                    // Get plugin version
                    XmlNode node_root = doc.SelectSingleNode("root");
                    if (node_root != null)
                    {
                        sgpluginVersion = node_root.Attributes["ver"].Value;
                    }

                    //load guide page information
                    XmlNodeList guideNodeList = doc.SelectNodes("/root/GuidePageList/Page");
                    foreach (XmlElement node in guideNodeList)
                    {
                        // ShowHtml must be exactly "true" in that case. Example: CategoryKey "C",
                        // LoaclHtml "intro.htm" and language "enu" give OffilePage
                        // PluginDirectory\Page\enu\intro.htm.
                        if (node.GetAttribute("ShowHtml") == "true")
                        {
                            GuideSetting page = new GuideSetting();
                            page.CategoryName = node.GetAttribute("CategoryKey");
                            page.FullTypeName = node.GetAttribute("type");
                            String sPath = Path.Combine(PluginDirectory, "Page");
                            sPath = Path.Combine(sPath, sLanguage);
                            page.OffilePage = Path.Combine(sPath, node.GetAttribute("LoaclHtml"));
                            CategoryHtmlList.Add(page);
                        }
                    }
                    // Get GrayPlugin list
                    XmlNodeList nodeList = doc.SelectNodes("/root/tasklist/task");
                    foreach (XmlElement node in nodeList)
                    {

                        // A feature of "available" leaves the task out entirely. "unavailable"
                        // makes a gray task that CheckPluginIsGray will hide. Any other value,
                        // including a missing attribute, makes a visible gray task.
                        sFeature = node.GetAttribute("feature").ToLower();
                        bUnavailable = false;

                        if (sFeature == "available")
                        {
                            TraceOut.Info("Plugin needn't gray \n");
                            continue;
                        }
                        else if (sFeature == "unavailable")
                        {
                            bUnavailable = true;
                        }

                        // Each entry becomes a LauncherTask flagged as a gray launcher.
                        // CheckPluginIsGray later copies its fields onto the plug-in task with the
                        // same key.
                        LauncherTask task = new LauncherTask();
                        
                        task.IsGrayLauncher = true;
                        
                        task.Key = node.GetAttribute("key");
                        task.CategoryKey = node.GetAttribute("CategoryKey");
                        task.SubCategoryKey = node.GetAttribute("SubCategoryKey");
                        task.tpid = node.GetAttribute("tpid");
                        // GrayURL is built by the host from the category and tpid, and is empty
                        // when no handler is attached.
                        task.GrayURL = CreateLearnmoreURL(task.CategoryKey, task.tpid);
                        task.LaunchPath = "iexplorer.exe";
                        task.bUnavailable = bUnavailable;
                        TraceOut.Info("GrayPlugin File Content Key {0} , CategoryKey {1}, SubCategoryKey{2}",task.Key,task.CategoryKey,task.SubCategoryKey);
                        GrayList.Add(task);
                    }
                    if (GrayList.Count > 0)
                    {
                        //find text for current language, if not exist, find english text
                        String EnglishPath = "/root/languagelist/enu/tasktext";
                        // The English texts are used only when the current language has no
                        // tasktext nodes at all, not for single tpids missing from it.
                        String langPath = "/root/languagelist/" + sLanguage + "/tasktext";
                        XmlNodeList LangNodeList = doc.SelectNodes(langPath);
                        if (LangNodeList.Count == 0)
                        {
                            LangNodeList = doc.SelectNodes(EnglishPath);
                        }

                        // Each text node is applied to every gray task with the same tpid. When
                        // tpids repeat, the later node wins.
                        foreach (XmlElement Langnode in LangNodeList)
                        {
                            sTaskKey = Langnode.GetAttribute("tpid");
                            foreach (Task TaskGray in GrayList)
                            {
                                if (sTaskKey == TaskGray.tpid)
                                {
                                    TaskGray.PopupText = Langnode.GetAttribute("popuptext");
                                    TaskGray.LearnMoreText = Langnode.GetAttribute("learnmore");
                                }
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    TraceOut.Info("Read file error {0} \n", ex.ToString());
                }
            }
            else
            {
                TraceOut.Info(" The download xml and initial xml file are not exist \n");
            }

            // The helper is looked up by relative path, so it must be in the current working
            // directory. It starts on every call, whether or not any configuration was read, and a
            // failure to start it is only logged.
            try
            {
                if (File.Exists("RCDownloadConfig.exe"))
                {
                    String queryParams = CreateDownloadXmlURL(sgpluginVersion);
                    // The arguments are the host-built query followed by the quoted target path.
                    // Example: query "v=1" and target C:\D\f.xml give: v=1 "C:\D\f.xml".
                    String fileInfo = queryParams + " \"" + strFilePath + "\"";
                    Process.Start("RCDownloadConfig.exe", fileInfo);
                }
            }
            catch (Exception ex)
            {
                TraceOut.Info(ex.ToString());
            }

            return GrayList;
        }

        /// <summary>
        /// GetLanguageName returns the three-letter Windows language name. It comes from the system
        /// default LCID on OS major versions below 6, and from the current UI culture otherwise.
        /// Example: LCID 1033 gives "ENU", which FindGrayPlugins lowercases to "enu".
        /// </summary>
        public String GetLanguageName()
        {

            OperatingSystem os = System.Environment.OSVersion;
            int lcid;
            if (os.Version.Major < 6)
            {
                lcid = GetSystemDefaultLCID();
            }
            else
            {
                lcid = CultureInfo.CurrentUICulture.LCID;
            }
            CultureInfo culture = new CultureInfo(lcid);
            return culture.ThreeLetterWindowsLanguageName;
        }
        /// <summary>
        /// FindPlugins first tries a fast path that rebuilds plug-ins from the cached information
        /// files, but only when this is not the first launch, the caller asked for those files and
        /// ValidatePluginInfoFile accepts them. Otherwise, or when that rebuild throws, it loads
        /// every plug-in DLL. When needPluginInforFiles is set, it then rewrites the information
        /// files.
        /// </summary>
        public void FindPlugins(Boolean needPluginInforFiles, Boolean isFirstLaunch)
        {
            // Both information files live in PluginInformation.RCFolderPathInAppData. These paths
            // are used both for validation and for deleting before the files are rewritten.
            String pluginsInforFilePath = Path.Combine(PluginInformation.RCFolderPathInAppData, PluginInformation.PluginsInforFileName);
            String iconsInforFilePath = Path.Combine(PluginInformation.RCFolderPathInAppData, PluginInformation.IconsInforFileName);
            Boolean isSuccess = false;
            // On a first launch the cache is never trusted, and a full scan follows.
            if (!isFirstLaunch)
            {
                if (needPluginInforFiles && ValidatePluginInfoFile(pluginsInforFilePath, iconsInforFilePath))
                {
                    _PluginInfor = new PluginInformation();
                    try
                    {
                        AddPluginFromInforFile();
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        TraceOut.Error("Failed to load plugins from information files. Error information: {0}", ex.Message);
                        // Only these four lists are emptied before falling back to a scan. That
                        // keeps the rescan from meeting keys that the partial rebuild already
                        // added.
                        this.TaskList.Clear();
                        this.OptionTaskList.Clear();
                        this.ServiceList.Clear();
                        this.PluginList.Clear();
                    }
                    if (isSuccess)
                    {
                        if (OnPluginsSearched != null)
                        {
                            this.OnPluginsSearched();
                        }
                        // A successful rebuild returns here after raising the event, so the
                        // directory scan below is skipped.
                        return;
                    }
                }
            }
            if (Directory.Exists(PluginDirectory))
            {
                List<String> listOfPluginFiles = GetPluginFilesInPluginDirectory();

                // FindGrayPlugins
                List<Task> GrayList = FindGrayPlugins();
                Plugin newPlugin = null;
                foreach (String sPluginFileName in listOfPluginFiles)
                {
                    //Plugins are loaded without saving information in files on demand such as installing and playing back by GrayDialog plugin.
                    if (needPluginInforFiles)
                    {
                        // Passing true asks Plugin.Load to keep the plug-in's information so it
                        // can be saved into the files below.
                        newPlugin = Plugin.Load(sPluginFileName, true);
                    }
                    else
                    {
                        newPlugin = Plugin.Load(sPluginFileName);
                    }
                    // CheckPluginIsGray accepts null, so it runs before the null test. A DLL that
                    // fails to load is simply skipped.
                    CheckPluginIsGray(newPlugin, GrayList);
                    if (newPlugin != null)
                    {
                        AddPlugin(newPlugin);
                    }
                }
                // UpdateFrequentTasks changes rows in Plugin.PluginsInforDataset, so it runs
                // before those rows are saved into the files.
                if (needPluginInforFiles)
                {
                    UpdateFrequentTasks();
                }

                if (needPluginInforFiles)
                {

                    // The old files are deleted before the new ones are saved. The success tag is
                    // written only after saving, and ValidatePluginInfoFile requires that tag
                    // before trusting the files.
                    if (File.Exists(pluginsInforFilePath))
                    {
                        File.Delete(pluginsInforFilePath);
                    }
                    if (File.Exists(iconsInforFilePath))
                    {
                        File.Delete(iconsInforFilePath);
                    }
                    Plugin.SavePluginsInforIntoFiles();
                    _PluginInfor = new PluginInformation();
                    _PluginInfor.WriteInfoFilesSuccessTag();
                }                
            }
            if (OnPluginsSearched != null)
            {
                this.OnPluginsSearched();
            }

        }

        /// <summary>
        /// UpdateFrequentTasks applies DefaultFrequentTasks.xml entries to tasks already accepted
        /// into TaskList. Only the fields whose *Set flag is true are copied. The two priority
        /// fields go both to the task and to its information row, while RunCount goes to the task
        /// only. Entries whose task was rejected or whose key is empty are skipped.
        /// </summary>
        private void UpdateFrequentTasks()
        {
            FrequentTasksList frequentTasksListAppData = new FrequentTasksList("DefaultFrequentTasks.xml");

            Task foundTask;
            foreach (FrequentTask frequentTaskItem in frequentTasksListAppData.FrequentTasks)
            {
                if (frequentTaskItem != null)
                {
                    if ((!String.IsNullOrEmpty(frequentTaskItem.Key)) && (Plugin.PluginsInforDataset != null))
                    {

                        foundTask = this.TaskList[frequentTaskItem.Key];
                        if (foundTask != null)
                        {
                            foreach (System.Data.DataRow row in Plugin.PluginsInforDataset.TaskInfor.Rows)
                            {
                                // The first row whose Key matches takes the values. The break
                                // stops any later duplicate row from being changed.
                                if (row != null && (String)row["Key"] == frequentTaskItem.Key)
                                {
                                    if (frequentTaskItem.FrequentTasksPrioritySet)
                                    {
                                        foundTask.FrequentTasksPriority = frequentTaskItem.FrequentTasksPriority;
                                        row["FrequentTasksPriority"] = (int)frequentTaskItem.FrequentTasksPriority;
                                    }
                                    if (frequentTaskItem.CategoryFeaturedTasksPrioritySet)
                                    {
                                        foundTask.CategoryFeaturedTasksPriority = frequentTaskItem.CategoryFeaturedTasksPriority;
                                        row["CategoryFeaturedTasksPriority"] = frequentTaskItem.CategoryFeaturedTasksPriority;
                                    }
                                    if (frequentTaskItem.RunCountSet)
                                    {
                                        foundTask.RunCount = frequentTaskItem.RunCount;
                                    }
                                    break;
                                }
                            }


                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registry key path for plug-ins.
        /// </summary>
        public String PluginRegistryKey
        {
            get
            {
                return _PluginRegistryKey;
            }
            set
            {
                _PluginRegistryKey = value;
            }
        }

        /// <summary>
        /// AddPluginFromInforFile rebuilds Plugin objects from the cached rows without loading
        /// plug-in types. The TaskType of each task row picks the concrete Task class and its
        /// property setter, and rows with other values are ignored. Services are rebuilt the same
        /// way, gray marks are applied, and each plug-in goes through AddPlugin in information-file
        /// mode. _PluginInfor must already be set.
        /// </summary>
        public void AddPluginFromInforFile()
        {
            Plugin newPlugin;
            PluginsInfor.PlugInInforDataTable pluginInfors = _PluginInfor.GetPluginsInfor();
            PluginsInfor.TaskInforRow[] taskInforInPlugin;
            PluginsInfor.ServiceInforRow[] serviceInforInPlugin;
            String pluginKey = String.Empty;
            String taskKey = String.Empty;
            List<Task> GrayList = FindGrayPlugins();

            foreach (PluginsInfor.PlugInInforRow pluginInfor in pluginInfors.Rows)
            {
                // The base Plugin type is used here, so GetType().Assembly would be this
                // framework's assembly. Passing true to AddPlugin keeps that assembly from being
                // assigned to the tasks.
                newPlugin = new Plugin();
                newPlugin.Build = pluginInfor.Build;
                newPlugin.Copyright = pluginInfor.CopyRight;
                newPlugin.DisplayName = pluginInfor.DisplayName;
                newPlugin.Key = pluginInfor.Key;
                newPlugin.Version = pluginInfor.Version;
                pluginKey = pluginInfor.Key;
                taskInforInPlugin = _PluginInfor.GetTasksInfor(pluginKey);
                serviceInforInPlugin = _PluginInfor.GetServicesInfor(pluginKey);
                PluginsInfor.ContentTaskInforRow contentTaskInfor;
                PluginsInfor.EmbeddedTaskInforRow embeddedTaskInfor;
                PluginsInfor.OptionTaskInforRow optionTaskInfor;
                PluginsInfor.MenuTaskInforRow menuTaskInfor;
                PluginsInfor.GuidePageTaskInforRow guidePageTaskInfor;
                PluginsInfor.LauncherTaskInforRow launcherTaskInfor;

                foreach (PluginsInfor.TaskInforRow taskInfor in taskInforInPlugin)
                {
                    taskKey = taskInfor.Key;
                    if (taskInfor.TaskType == (int)TaskTypeEnum.EmbeddedTask)
                    {
                        EmbeddedTask embeddedTask = new EmbeddedTask();
                        contentTaskInfor = _PluginInfor.GetContentTaskInfor(pluginKey, taskKey);
                        embeddedTaskInfor = _PluginInfor.GetEmbeddedTaskInfor(pluginKey, taskKey);
                        SetEmbeddedTaskProperties(ref embeddedTask, taskInfor, contentTaskInfor, embeddedTaskInfor);
                        newPlugin.TaskItems.Add(embeddedTask);
                    }
                    else if (taskInfor.TaskType == (int)TaskTypeEnum.OptionTask)
                    {
                        OptionTask optionTask = new OptionTask();
                        contentTaskInfor = _PluginInfor.GetContentTaskInfor(pluginKey, taskKey);
                        optionTaskInfor = _PluginInfor.GetOptionTaskInfo(pluginKey, taskKey);
                        SetOptionTaskProperties(ref optionTask, taskInfor, contentTaskInfor, optionTaskInfor);
                        newPlugin.OptionItems.Add(optionTask);

                    }
                    else if (taskInfor.TaskType == (int)TaskTypeEnum.MenuTask)
                    {
                        MenuTask menuTask = new MenuTask();
                        menuTaskInfor = _PluginInfor.GetMenuTaskInfor(pluginKey, taskKey);
                        SetMenuTaskProperties(ref menuTask, taskInfor, menuTaskInfor);
                        newPlugin.TaskItems.Add(menuTask);

                    }
                    else if (taskInfor.TaskType == (int)TaskTypeEnum.GuidePageTask)
                    {
                        GuidePageTask guidePageTask = new GuidePageTask();
                        contentTaskInfor = _PluginInfor.GetContentTaskInfor(pluginKey, taskKey);
                        guidePageTaskInfor = _PluginInfor.GetGuidePageTaskInfor(pluginKey, taskKey);
                        SetGuidePageTaskProperties(ref guidePageTask, taskInfor, contentTaskInfor, guidePageTaskInfor);
                        newPlugin.TaskItems.Add(guidePageTask);

                    }
                    else if (taskInfor.TaskType == (int)TaskTypeEnum.ContentTask)
                    {
                        ContentTask contentTask = new ContentTask();
                        contentTaskInfor = _PluginInfor.GetContentTaskInfor(pluginKey, taskKey);
                        SetContentTaskProperties(ref contentTask, taskInfor, contentTaskInfor);
                        newPlugin.TaskItems.Add(contentTask);
                    }
                    else if (taskInfor.TaskType == (int)TaskTypeEnum.LauncherTask)
                    {
                        LauncherTask launcher = new LauncherTask();
                        launcherTaskInfor = _PluginInfor.GetLauncherTaskInfor(pluginKey, taskKey);
                        SetLauncherTaskProperties(ref launcher, taskInfor, launcherTaskInfor);
                        newPlugin.TaskItems.Add(launcher);
                    }
                }
                foreach (PluginsInfor.ServiceInforRow serviceInforItem in serviceInforInPlugin)
                {
                    Service service = new Service();
                    service.ClassAssemblyLocation = serviceInforItem.ClassAssemblyLocation;
                    service.ClassName = serviceInforItem.ClassName;
                    service.Key = serviceInforItem.Key;
                    // The stored integer is cast straight to StartupKind, so a value outside the
                    // enum passes through unchanged.
                    service.StartupKind = (StartupKind)serviceInforItem.StartupKind;
                    newPlugin.ServiceItems.Add(service);
                }
                CheckPluginIsGray(newPlugin, GrayList);
                if (newPlugin != null)
                {
                    AddPlugin(newPlugin, true);
                }
            }
        }

        /// <summary>
        /// AddFileAssociationsIntoTask adds one FileAssociation per cached row, carrying the
        /// extension, the task key and the priority cast to uint. A null array leaves the task's
        /// list as it was.
        /// </summary>
        private void AddFileAssociationsIntoTask(Task task, String pluginKey, String taskKey)
        {
            PluginsInfor.FileAssociationRow[] fileAssociationInfors = _PluginInfor.GetFileAssociationsInfor(pluginKey, taskKey);
            if (fileAssociationInfors != null)
            {
                FileAssociation fileAssociation = null;
                foreach (PluginsInfor.FileAssociationRow fileAssociationInfor in fileAssociationInfors)
                {
                    fileAssociation = new FileAssociation(fileAssociationInfor.Extension, taskKey, (uint)fileAssociationInfor.Priority);
                    task.FileAssociationList.Add(fileAssociation);
                }

            }
        }

        /// <summary>
        /// SetContentTaskProperties copies the common task columns and then the content columns
        /// onto the task. Either row may be null, and then its group of properties is left at the
        /// defaults. The icon is decoded from stored bytes, and a decode error propagates to
        /// FindPlugins, which falls back to a full scan.
        /// </summary>
        private void SetContentTaskProperties(ref ContentTask contentTask, PluginsInfor.TaskInforRow taskInforRow, PluginsInfor.ContentTaskInforRow contentTaskInforRow)
        {
            if (taskInforRow != null)
            {
                contentTask.CategoryKey = taskInforRow.CategoryKey;
                contentTask.CategoryFeaturedTasksPriority = taskInforRow.CategoryFeaturedTasksPriority;
                contentTask.Description = taskInforRow.Description;
                contentTask.DisplayName = taskInforRow.DisplayName;
                // The (uint) cast runs unchecked, so a stored -1 becomes 4294967295, which ranks
                // above every non-negative priority.
                contentTask.FrequentTasksPriority = (uint)taskInforRow.FrequentTasksPriority;
                this.AddFileAssociationsIntoTask(contentTask, taskInforRow.PluginKey, taskInforRow.Key);
                IconsInfor.TaskIconsInforRow taskIconInfor = _PluginInfor.GetTaskInconInfor(taskInforRow.PluginKey, taskInforRow.Key);
                if (taskIconInfor != null)
                {

                    MemoryStream taskIconMS = new MemoryStream(taskIconInfor.Icon);
                    ImageBrush taskIcon = new ImageBrush(); ;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    taskIcon.ImageSource = (ImageSource)isc.ConvertFrom(taskIconMS);
                    contentTask.Icon = taskIcon;
                }
                contentTask.Key = taskInforRow.Key;
                contentTask.MenuDisplayName = taskInforRow.MenuDisplayName;
                contentTask.NeedsAttention = taskInforRow.NeedsAttention;
                contentTask.Priority = (uint)taskInforRow.Priority;
                contentTask.ShowInFrequentTasksList = taskInforRow.ShowInFrequentTasksList;
                contentTask.ShowInMenus = taskInforRow.ShowInMenus;
                contentTask.State = (Task.TaskState)taskInforRow.State;
                contentTask.SubCategoryKey = taskInforRow.SubCategoryKey;
                contentTask.TrialFeatureName = taskInforRow.TrialFeatureName;
            }
            if (contentTaskInforRow != null)
            {
                contentTask.ClassAssemblyLocation = contentTaskInforRow.ClassAssemblyLocation;
                contentTask.ClassName = contentTaskInforRow.ClassName;
                // The Uri constructor needs an absolute URI. An empty string is skipped so the
                // task keeps its default ContentUri.
                if (contentTaskInforRow.ContentUri != String.Empty)
                {
                    contentTask.ContentUri = new Uri(contentTaskInforRow.ContentUri);
                }
                contentTask.ProjectSaveEnabled = contentTaskInforRow.ProjectSaveEnabled;
            }
        }

        /// <summary>
        /// Like SetContentTaskProperties, plus the option row's TaskKeys. Example: "A;B" adds "A"
        /// and "B", and a trailing ";" also adds an empty key.
        /// </summary>
        private void SetOptionTaskProperties(ref OptionTask optionTask, PluginsInfor.TaskInforRow taskInforRow, PluginsInfor.ContentTaskInforRow contentTaskInforRow, PluginsInfor.OptionTaskInforRow optionTaskInforRow)
        {
            if (taskInforRow != null)
            {
                optionTask.CategoryKey = taskInforRow.CategoryKey;
                optionTask.CategoryFeaturedTasksPriority = taskInforRow.CategoryFeaturedTasksPriority;
                optionTask.Description = taskInforRow.Description;
                optionTask.DisplayName = taskInforRow.DisplayName;
                optionTask.FrequentTasksPriority = (uint)taskInforRow.FrequentTasksPriority;
                this.AddFileAssociationsIntoTask(optionTask, taskInforRow.PluginKey, taskInforRow.Key);
                IconsInfor.TaskIconsInforRow taskIconInfor = _PluginInfor.GetTaskInconInfor(taskInforRow.PluginKey, taskInforRow.Key);
                if (taskIconInfor != null)
                {

                    MemoryStream taskIconMS = new MemoryStream(taskIconInfor.Icon);
                    ImageBrush taskIcon = new ImageBrush(); ;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    taskIcon.ImageSource = (ImageSource)isc.ConvertFrom(taskIconMS);
                    optionTask.Icon = taskIcon;
                }
                optionTask.Key = taskInforRow.Key;
                optionTask.MenuDisplayName = taskInforRow.MenuDisplayName;
                optionTask.NeedsAttention = taskInforRow.NeedsAttention;
                optionTask.Priority = (uint)taskInforRow.Priority;
                optionTask.ShowInFrequentTasksList = taskInforRow.ShowInFrequentTasksList;
                optionTask.ShowInMenus = taskInforRow.ShowInMenus;
                optionTask.State = (Task.TaskState)taskInforRow.State;
                optionTask.SubCategoryKey = taskInforRow.SubCategoryKey;
                optionTask.TrialFeatureName = taskInforRow.TrialFeatureName;
            }
            if (contentTaskInforRow != null)
            {
                optionTask.ClassAssemblyLocation = contentTaskInforRow.ClassAssemblyLocation;
                optionTask.ClassName = contentTaskInforRow.ClassName;
                if (contentTaskInforRow.ContentUri != String.Empty)
                {
                    optionTask.ContentUri = new Uri(contentTaskInforRow.ContentUri);
                }
                optionTask.ProjectSaveEnabled = contentTaskInforRow.ProjectSaveEnabled;
            }
            if (optionTaskInforRow != null)
            {
                if (!String.IsNullOrEmpty(optionTaskInforRow.TaskKeys))
                {
                    string[] strTaskKeys = optionTaskInforRow.TaskKeys.Split(';');
                    foreach (string taskKey in strTaskKeys)
                    {
                        optionTask.TaskKeys.Add(taskKey);
                    }
                }


            }

        }

        /// <summary>
        /// Like SetContentTaskProperties, plus the embedded row's fields. CreateKind decides in
        /// SelectEmbeddedTask whether an existing UI is reused.
        /// </summary>
        private void SetEmbeddedTaskProperties(ref EmbeddedTask embeddedTask, PluginsInfor.TaskInforRow taskInforRow, PluginsInfor.ContentTaskInforRow contentTaskInforRow, PluginsInfor.EmbeddedTaskInforRow embeddedTaskInforRow)
        {
            if (taskInforRow != null)
            {
                embeddedTask.CategoryKey = taskInforRow.CategoryKey;
                embeddedTask.CategoryFeaturedTasksPriority = taskInforRow.CategoryFeaturedTasksPriority;
                embeddedTask.Description = taskInforRow.Description;
                embeddedTask.DisplayName = taskInforRow.DisplayName;
                embeddedTask.FrequentTasksPriority = (uint)taskInforRow.FrequentTasksPriority;
                this.AddFileAssociationsIntoTask(embeddedTask, taskInforRow.PluginKey, taskInforRow.Key);
                IconsInfor.TaskIconsInforRow taskIconInfor = _PluginInfor.GetTaskInconInfor(taskInforRow.PluginKey, taskInforRow.Key);
                if (taskIconInfor != null)
                {

                    MemoryStream taskIconMS = new MemoryStream(taskIconInfor.Icon);
                    ImageBrush taskIcon = new ImageBrush(); ;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    taskIcon.ImageSource = (ImageSource)isc.ConvertFrom(taskIconMS);
                    embeddedTask.Icon = taskIcon;
                }
                embeddedTask.Key = taskInforRow.Key;
                embeddedTask.MenuDisplayName = taskInforRow.MenuDisplayName;
                embeddedTask.NeedsAttention = taskInforRow.NeedsAttention;
                embeddedTask.Priority = (uint)taskInforRow.Priority;
                embeddedTask.ShowInFrequentTasksList = taskInforRow.ShowInFrequentTasksList;
                embeddedTask.ShowInMenus = taskInforRow.ShowInMenus;
                embeddedTask.State = (Task.TaskState)taskInforRow.State;
                embeddedTask.SubCategoryKey = taskInforRow.SubCategoryKey;
                embeddedTask.TrialFeatureName = taskInforRow.TrialFeatureName;
            }
            if (contentTaskInforRow != null)
            {
                embeddedTask.ClassAssemblyLocation = contentTaskInforRow.ClassAssemblyLocation;
                embeddedTask.ClassName = contentTaskInforRow.ClassName;
                if (contentTaskInforRow.ContentUri != String.Empty)
                {
                    embeddedTask.ContentUri = new Uri(contentTaskInforRow.ContentUri);
                }
                embeddedTask.ProjectSaveEnabled = contentTaskInforRow.ProjectSaveEnabled;
            }
            if (embeddedTaskInforRow != null)
            {
                embeddedTask.AddToActiveList = embeddedTaskInforRow.AddToActiveList;
                embeddedTask.BusyText = embeddedTaskInforRow.BusyText;
                embeddedTask.CreateKind = (CreateKind)embeddedTaskInforRow.CreateKind;
                embeddedTask.LongName = embeddedTaskInforRow.LongName;
            }
        }

        /// <summary>
        /// Menu tasks have no content row. Only the shared columns and DisplayOptions are set.
        /// </summary>
        private void SetMenuTaskProperties(ref MenuTask menuTask, PluginsInfor.TaskInforRow taskInforRow, PluginsInfor.MenuTaskInforRow menuTaskInforRow)
        {
            if (taskInforRow != null)
            {
                menuTask.CategoryKey = taskInforRow.CategoryKey;
                menuTask.CategoryFeaturedTasksPriority = taskInforRow.CategoryFeaturedTasksPriority;
                menuTask.Description = taskInforRow.Description;
                menuTask.DisplayName = taskInforRow.DisplayName;
                menuTask.FrequentTasksPriority = (uint)taskInforRow.FrequentTasksPriority;
                this.AddFileAssociationsIntoTask(menuTask, taskInforRow.PluginKey, taskInforRow.Key);
                IconsInfor.TaskIconsInforRow taskIconInfor = _PluginInfor.GetTaskInconInfor(taskInforRow.PluginKey, taskInforRow.Key);
                if (taskIconInfor != null)
                {

                    MemoryStream taskIconMS = new MemoryStream(taskIconInfor.Icon);
                    ImageBrush taskIcon = new ImageBrush(); ;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    taskIcon.ImageSource = (ImageSource)isc.ConvertFrom(taskIconMS);
                    menuTask.Icon = taskIcon;
                }
                menuTask.Key = taskInforRow.Key;
                menuTask.MenuDisplayName = taskInforRow.MenuDisplayName;
                menuTask.NeedsAttention = taskInforRow.NeedsAttention;
                menuTask.Priority = (uint)taskInforRow.Priority;
                menuTask.ShowInFrequentTasksList = taskInforRow.ShowInFrequentTasksList;
                menuTask.ShowInMenus = taskInforRow.ShowInMenus;
                menuTask.State = (Task.TaskState)taskInforRow.State;
                menuTask.SubCategoryKey = taskInforRow.SubCategoryKey;
                menuTask.TrialFeatureName = taskInforRow.TrialFeatureName;
            }
            if (menuTaskInforRow != null)
            {
                menuTask.DisplayOptions = (MenuTask.DisplayOption)menuTaskInforRow.DisplayOptions;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one loads ClassAssembly at once. It looks in
        /// PluginDirectory, then in its parent folder. A guide page row, when present, then
        /// replaces the Description, DisplayName and Icon taken from the task row.
        /// </summary>
        private void SetGuidePageTaskProperties(ref GuidePageTask guidePageTask, PluginsInfor.TaskInforRow taskInforRow, PluginsInfor.ContentTaskInforRow contentTaskInforRow, PluginsInfor.GuidePageTaskInforRow guidePageTaskInforRow)
        {
            if (taskInforRow != null)
            {
                guidePageTask.CategoryKey = taskInforRow.CategoryKey;
                guidePageTask.CategoryFeaturedTasksPriority = taskInforRow.CategoryFeaturedTasksPriority;
                guidePageTask.Description = taskInforRow.Description;
                guidePageTask.DisplayName = taskInforRow.DisplayName;
                guidePageTask.FrequentTasksPriority = (uint)taskInforRow.FrequentTasksPriority;
                this.AddFileAssociationsIntoTask(guidePageTask, taskInforRow.PluginKey, taskInforRow.Key);
                IconsInfor.TaskIconsInforRow taskIconInfor = _PluginInfor.GetTaskInconInfor(taskInforRow.PluginKey, taskInforRow.Key);
                if (taskIconInfor != null)
                {
                    MemoryStream taskIconMS = new MemoryStream(taskIconInfor.Icon);
                    ImageBrush taskIcon = new ImageBrush(); ;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    taskIcon.ImageSource = (ImageSource)isc.ConvertFrom(taskIconMS);
                    guidePageTask.Icon = taskIcon;
                }
                guidePageTask.Key = taskInforRow.Key;
                guidePageTask.MenuDisplayName = taskInforRow.MenuDisplayName;
                guidePageTask.NeedsAttention = taskInforRow.NeedsAttention;
                guidePageTask.Priority = (uint)taskInforRow.Priority;
                guidePageTask.ShowInFrequentTasksList = taskInforRow.ShowInFrequentTasksList;
                guidePageTask.ShowInMenus = taskInforRow.ShowInMenus;
                guidePageTask.State = (Task.TaskState)taskInforRow.State;
                guidePageTask.SubCategoryKey = taskInforRow.SubCategoryKey;
                guidePageTask.TrialFeatureName = taskInforRow.TrialFeatureName;
            }
            if (contentTaskInforRow != null)
            {
                if (!String.IsNullOrEmpty(contentTaskInforRow.ClassAssemblyLocation))
                {
                    String filePath = Path.Combine(PluginDirectory, contentTaskInforRow.ClassAssemblyLocation);
                    if (!File.Exists(filePath))
                    {
                        //To comply with the OC depedency model, some plugins is placed in the plugins folder, but some are placed in the third party folder.
                        //For example, RxInspector.dll is placed in the third party folder, but its depedenct assemblies support.dll is placed in plugins folder.
                        filePath = Path.Combine(Current.PluginDirectory.Substring(0, PluginDirectory.LastIndexOf('\\')), contentTaskInforRow.ClassAssemblyLocation);
                    }
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            // A load failure is logged with its inner exception. ClassAssembly
                            // stays unset, while the remaining properties are still copied.
                            guidePageTask.ClassAssembly = Assembly.LoadFile(filePath);
                        }
                        catch (Exception ex)
                        {
                            TraceOut.Error("Failed to load plugin: \"{0}\" (Exception generated follows)", filePath);
                            TraceOut.Error(ex);
                            if (ex.InnerException != null)
                            {
                                TraceOut.Error(ex.InnerException);
                            }
                        }
                    }
                }
                guidePageTask.ClassAssemblyLocation = contentTaskInforRow.ClassAssemblyLocation;
                guidePageTask.ClassName = contentTaskInforRow.ClassName;
                if (contentTaskInforRow.ContentUri != String.Empty)
                {
                    guidePageTask.ContentUri = new Uri(contentTaskInforRow.ContentUri);
                }
                guidePageTask.ProjectSaveEnabled = contentTaskInforRow.ProjectSaveEnabled;
            }
            if (guidePageTaskInforRow != null)
            {
                guidePageTask.Description = guidePageTaskInforRow.Description;
                guidePageTask.DisplayName = guidePageTaskInforRow.DisplayName;
                IconsInfor.GuidePageTaskIconsInforRow taskIconInfor = _PluginInfor.GetGuidePageTaskInconInfor(guidePageTaskInforRow.PluginKey, guidePageTaskInforRow.Key);
                if (taskIconInfor != null)
                {
                    MemoryStream taskIconMS = new MemoryStream(taskIconInfor.Icon);
                    ImageBrush taskIcon = new ImageBrush(); ;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    taskIcon.ImageSource = (ImageSource)isc.ConvertFrom(taskIconMS);
                    guidePageTask.Icon = taskIcon;
                }
                guidePageTask.HelpFile = guidePageTaskInforRow.HelpFile;
                guidePageTask.HelpTopic = guidePageTaskInforRow.HelpTopic;
            }
        }



        /// <summary>
        /// The launcher row supplies LaunchPath and CommandLineArguments. AddPlugin later checks,
        /// for non-gray launchers, that LaunchPath is registered as installed.
        /// </summary>
        private void SetLauncherTaskProperties(ref LauncherTask launcherTask, PluginsInfor.TaskInforRow taskInforRow, PluginsInfor.LauncherTaskInforRow launcherTaskInforRow)
        {
            if (taskInforRow != null)
            {
                launcherTask.CategoryKey = taskInforRow.CategoryKey;
                launcherTask.CategoryFeaturedTasksPriority = taskInforRow.CategoryFeaturedTasksPriority;
                launcherTask.Description = taskInforRow.Description;
                launcherTask.DisplayName = taskInforRow.DisplayName;
                launcherTask.FrequentTasksPriority = (uint)taskInforRow.FrequentTasksPriority;
                this.AddFileAssociationsIntoTask(launcherTask, taskInforRow.PluginKey, taskInforRow.Key);
                IconsInfor.TaskIconsInforRow taskIconInfor = _PluginInfor.GetTaskInconInfor(taskInforRow.PluginKey, taskInforRow.Key);
                if (taskIconInfor != null)
                {

                    MemoryStream taskIconMS = new MemoryStream(taskIconInfor.Icon);
                    ImageBrush taskIcon = new ImageBrush();
                    ImageSourceConverter isc = new ImageSourceConverter();
                    taskIcon.ImageSource = (ImageSource)isc.ConvertFrom(taskIconMS);
                    launcherTask.Icon = taskIcon;
                }
                launcherTask.Key = taskInforRow.Key;
                launcherTask.MenuDisplayName = taskInforRow.MenuDisplayName;
                launcherTask.NeedsAttention = taskInforRow.NeedsAttention;
                launcherTask.Priority = (uint)taskInforRow.Priority;
                launcherTask.ShowInMenus = taskInforRow.ShowInMenus;
                launcherTask.ShowInFrequentTasksList = taskInforRow.ShowInFrequentTasksList;
                launcherTask.State = (Task.TaskState)taskInforRow.State;
                launcherTask.SubCategoryKey = taskInforRow.SubCategoryKey;
                launcherTask.TrialFeatureName = taskInforRow.TrialFeatureName;
            }
            if (launcherTaskInforRow != null)
            {
                launcherTask.CommandLineArguments = launcherTaskInforRow.CommandLineArguments;
                launcherTask.LaunchPath = launcherTaskInforRow.LaunchPath;
            }
        }

        /// <summary>
        /// The public overload treats the plug-in as loaded from its own assembly. Tasks, option
        /// tasks and services without a ClassAssembly then get newPlugin's assembly.
        /// </summary>
        public void AddPlugin(Plugin newPlugin)
        {
            AddPlugin(newPlugin, false);
        }

        /// <summary>
        /// AddPlugin rejects a whole plug-in only when its Key is empty. Each task is checked on
        /// its own and added only if it passes every check. Option tasks and services are added
        /// with no checks. The plug-in goes into _PluginList even if all of its tasks were
        /// rejected.
        /// </summary>
        private void AddPlugin(Plugin newPlugin, bool isFromInformationFile)
        {
            //Fire an event to notify "Loading [Plugin Friendly Name]"
            if (OnPluginLoading != null)
            {
                this.OnPluginLoading(newPlugin.DisplayName);
            }

            bool hasErrors = false;

            TraceOut.Info("Processing: Plugin (" + newPlugin.ToString() + ") Key: {0}", newPlugin.Key);

            // A missing DisplayName is only logged as a warning.
            if (String.IsNullOrEmpty(newPlugin.Key))
            {
                TraceOut.Error("\tError: Key is missing");
                hasErrors = true;
            }
            if (String.IsNullOrEmpty(newPlugin.DisplayName))
            {
                TraceOut.Error("\tWarning: DisplayName is missing");
            }

            if (!hasErrors)
            {

                foreach (Task taskItem in newPlugin.TaskItems)
                {
                    TraceOut.Info("\tProcessing: {0} \"{1}\" for category \"{2}\" Key: {3}", taskItem.GetType().Name, taskItem.DisplayName, taskItem.CategoryKey, taskItem.Key);
                    // _PluginKey is set before the checks, so rejected tasks carry it too.
                    taskItem._PluginKey = newPlugin.Key;
                    bool hasError = false;

                    if (String.IsNullOrEmpty(taskItem.Key))
                    {
                        TraceOut.Error("\t\tError: Key is missing");
                        hasError = true;
                    }
                    if (String.IsNullOrEmpty(taskItem.CategoryKey))
                    {
                        TraceOut.Error("\t\tError: CategoryKey is missing");
                        hasError = true;
                    }
                    if (taskItem.Category == null)
                    {
                        TraceOut.Error("\t\tError: Category with key \"{0}\" not found", taskItem.CategoryKey);
                        hasError = true;
                    }

                    // Guide page tasks do not need a subcategory, menu tasks do not need an icon,
                    // and neither needs a description.
                    if (!(taskItem is GuidePageTask))
                    {
                        if (String.IsNullOrEmpty(taskItem.SubCategoryKey))
                        {
                            TraceOut.Error("\t\tError: SubCategoryKey is missing");
                            hasError = true;
                        }
                        if (taskItem.SubCategory == null)
                        {
                            TraceOut.Error("\t\tError: SubCategory with key \"{0}\" not found in Category with key \"{1}\"", taskItem.SubCategoryKey, taskItem.CategoryKey);
                            hasError = true;
                        }
                    }
                    if (!(taskItem is MenuTask))
                    {
                        if (taskItem.Icon == null)
                        {
                            TraceOut.Error("\t\tError: Icon is missing");
                            hasError = true;
                        }
                    }
                    if (String.IsNullOrEmpty(taskItem.DisplayName))
                    {
                        TraceOut.Error("\t\tError: DisplayName is missing");
                        hasError = true;
                    }
                    if (!(taskItem is MenuTask) && !(taskItem is GuidePageTask))
                    {
                        if (String.IsNullOrEmpty(taskItem.Description))
                        {
                            TraceOut.Error("\t\tError: Description is missing");
                            hasError = true;
                        }
                    }
                    // In information-file mode the plug-in is the base Plugin type, so
                    // ClassAssembly comes from the cached rows or, for guide pages, from the
                    // setter's own load.
                    if (!isFromInformationFile)
                    {
                        ContentTask contentTask = taskItem as ContentTask;
                        if (contentTask != null)
                        {
                            if (contentTask.ClassAssembly == null)
                            {
                                contentTask.ClassAssembly = newPlugin.GetType().Assembly;
                            }
                        }
                    }
                    // Gray launchers skip this check. Other launchers need a non-empty LaunchPath
                    // that IsLauncherTaskInstalled resolves through the registry to an existing
                    // file.
                    if (taskItem is LauncherTask)
                    {
                        LauncherTask launcher = taskItem as LauncherTask;
                        if (!launcher.IsGrayLauncher)
                        {
                            if ((String.IsNullOrEmpty(launcher.LaunchPath) || !IsLauncherTaskInstalled(launcher)))
                            {
                                TraceOut.Error("\t\tError: Launch path is empty or launcher is not installed");
                                hasError = true;
                            }
                        }
                    }

                    // A key already in TaskList rejects the task when the category is the same,
                    // whatever the subcategory. In another category it is only a warning and the
                    // task is added, so TaskList can hold two tasks with one key.
                    if (TaskList[taskItem.Key] != null)
                    {
                        Task dupTask = TaskList[taskItem.Key];
                        if (dupTask.CategoryKey == taskItem.CategoryKey)
                        {
                            if (dupTask.SubCategoryKey == taskItem.SubCategoryKey)
                            {
                                TraceOut.Error("\t\tError: Task \"{0}\" with same key \"{1}\" already added to category \"{2}\" - \"{3}\"", dupTask.DisplayName, dupTask.Key, dupTask.Category, dupTask.SubCategory);
                                hasError = true;
                            }
                            else
                            {
                                TraceOut.Error("\t\tError: Task \"{0}\" with same key \"{1}\" already added to category \"{2}\" - \"{3}\"", dupTask.DisplayName, dupTask.Key, dupTask.Category, dupTask.SubCategory);
                                hasError = true;
                            }
                        }
                        else
                        {
                            TraceOut.Error("\t\tWarning: Found task \"{0}\" with same key \"{1}\" in category \"{2}\"", dupTask.DisplayName, dupTask.Key, dupTask.Category);
                        }

                    }

                    if (hasError)
                    {
                        TraceOut.Error("\tSkipped: {0} \"{1}\"", taskItem.GetType().Name, taskItem.DisplayName);
                    }
                    else
                    {

                        //Fire an event to notify "\t\t with [Task Friendly Name]"
                        if (OnTaskLoading != null)
                        {
                            this.OnTaskLoading(taskItem.DisplayName);
                        }

                        this.TaskList.Add(taskItem);

                        // A guide page task replaces the category's current one only if its
                        // Priority is strictly higher. Example: an existing 5 against a new 5
                        // keeps the existing one, while a new 6 replaces it, so ties go to the
                        // first added.
                        if (taskItem is GuidePageTask)
                        {
                            // make sure we don't override a higher priority guide page task for the category
                            if (taskItem.Category.GuidePageTask == null || (taskItem.Category.GuidePageTask != null && taskItem.Category.GuidePageTask.Priority < taskItem.Priority))
                            {
                                taskItem.Category.GuidePageTask = taskItem as GuidePageTask;
                                TraceOut.Info("\tAssigned Guide Page Task \"{0}\" with key \"{1}\" to Category \"{2}\"", taskItem.DisplayName, taskItem.Key, taskItem.Category);
                            }
                            else
                            {
                                TraceOut.Info("\tInsufficient priority to re-assign Guide Page Task \"{0}\" with key \"{1}\" for Category \"{2}\"", taskItem.DisplayName, taskItem.Key, taskItem.Category);
                            }
                        }

                        TraceOut.Info("\tAdded: {0} \"{1}\" to category \"{2}\" - \"{3}\"", taskItem.GetType().Name, taskItem.DisplayName, taskItem.Category, taskItem.SubCategory);
                        TraceOut.Info("\t\tPriority: 0x{0:X} FrequentTasksPriority: 0x{1:X} ShowInMenus: {2} IsLauncher: {3}", taskItem.Priority, taskItem.FrequentTasksPriority, taskItem.ShowInMenus, taskItem.IsLauncher);

                        foreach (FileAssociation fileItem in taskItem.FileAssociationList)
                        {
                            // The association's TaskKey is overwritten with the task's own key
                            // before it is registered.
                            fileItem.TaskKey = taskItem.Key;
                            if (this._FileAssociations.Add(fileItem))
                            {
                                TraceOut.Info("\t\tAdded file association: \"{0}\" to task \"{1}\"", fileItem.Extension, taskItem.DisplayName);
                            }
                            else
                            {
                                TraceOut.Info("Failed to add file association: \"{0}\" to task \"{1}\"", fileItem.Extension, taskItem.DisplayName);
                            }

                        }


                    }
                }

                // Option tasks get no key, category or duplicate checks. A plug-in loaded twice
                // would add its option tasks twice.
                foreach (OptionTask optionItem in newPlugin.OptionItems)
                {
                    TraceOut.Info("\tProcessing: {0} \"{1}\" Key: {2}", optionItem.GetType().Name, optionItem.DisplayName, optionItem.Key);
                    optionItem._PluginKey = newPlugin.Key;

                    if (!isFromInformationFile)
                    {
                        if (optionItem.ClassAssembly == null)
                        {
                            optionItem.ClassAssembly = newPlugin.GetType().Assembly;
                        }
                    }

                    //Fire an event to notify "\t\t with [Task Friendly Name]"
                    if (OnTaskLoading != null)
                    {
                        this.OnTaskLoading(optionItem.DisplayName);
                    }
                    this.OptionTaskList.Add(optionItem);
                    TraceOut.Info("\tAdded: {0} \"{1}\"", optionItem.GetType().Name, optionItem.DisplayName);
                }


                foreach (Service serviceItem in newPlugin.ServiceItems)
                {
                    TraceOut.Info("\tProcessing: {0} \"{1}\" Key: {2}", serviceItem.GetType().Name, serviceItem.ClassName, serviceItem.Key);

                    if (!isFromInformationFile)
                    {
                        if (serviceItem.ClassAssembly == null)
                        {
                            serviceItem.ClassAssembly = newPlugin.GetType().Assembly;
                        }
                    }

                    //Fire an event to notify "\t\t with [Task Friendly Name]"
                    if (OnTaskLoading != null)
                    {
                        this.OnTaskLoading(serviceItem.ToString());
                    }
                    this.ServiceList.Add(serviceItem);
                    TraceOut.Info("\tAdded: {0} \"{1}\"", serviceItem.GetType().Name, serviceItem.ClassName);
                }

                _PluginList.Add(newPlugin);

                // intercept for plug-ins with ReadOnlySettings
                IReadOnlySettingsProvider readOnlyPlugin = newPlugin as IReadOnlySettingsProvider;
                if (readOnlyPlugin != null)
                {
                    IReadOnlySettings readOnlySettings = readOnlyPlugin.ReadOnlySettings;
                    if (readOnlySettings != null)
                    {
                        // SortedDictionary.Add throws if the key is already present. That is why
                        // ReloadPlugin removes the old entry before calling AddPlugin again.
                        _ReadOnlySettings.Add(newPlugin.Key, readOnlySettings);
                    }
                }

                TraceOut.Info("Added: Plugin (" + newPlugin.ToString() + ")");
            }
            else
            {
                TraceOut.Error("Skipped: Plugin (" + newPlugin.ToString() + ")");
            }
        }

        /// <summary>
        /// GetPluginKey resolves the owning plug-in key from the cached information files, not from
        /// the in-memory lists. It returns String.Empty when no row is found.
        /// </summary>
        public String GetPluginKey(String taskKey)
        {
            String pluginKey = String.Empty;

            if (_PluginInfor == null)
                _PluginInfor = new PluginInformation();
            PluginsInfor.TaskInforRow taskInfor = _PluginInfor.GetTaskInfor(taskKey);
            if (taskInfor != null)
            {
                pluginKey = taskInfor.PluginKey;

            }
            return pluginKey;
        }

        /// <summary>
        /// Reload a given plugin based on the Plugin Key.
        /// </summary>
        /// <param name="reloadedPluginKey">The key of the plugin to reload.</param>
        /// <returns></returns>
        public Boolean ReloadPlugin(String reloadedPluginKey)
        {
            // ReloadPlugin finds the plug-in DLL by its recorded Name, loads a fresh instance and
            // removes the old tasks, option tasks, services and read-only settings, then adds the
            // new instance back. It returns true only if at least one old task was removed from
            // TaskList. A plug-in with only services is reloaded but still reports false.
            Boolean isReloaded = false;

            if (_PluginInfor == null)
                _PluginInfor = new PluginInformation();
            PluginsInfor.PlugInInforRow pluginInfor = _PluginInfor.GetPluginInfor(reloadedPluginKey);
            if (pluginInfor != null)
            {
                String pluginFileName = Path.Combine(Current.PluginDirectory, pluginInfor.Name + ".dll");

                if (!String.IsNullOrEmpty(pluginFileName) && File.Exists(pluginFileName))
                {
                    Plugin newPlugin = Plugin.Load(pluginFileName);
                    if (newPlugin != null)
                    {
                        // remove tasks from taskmanager
                        foreach (Task t in newPlugin.TaskItems)
                        {
                            string key = t.Key;
                            // For each key, only the first matching task is removed. The loop
                            // breaks right after Remove, so the enumeration does not continue over
                            // the changed collection.
                            foreach (Task task in Current.TaskList)
                            {
                                if (0 == string.Compare(task.Key, key, false))
                                {
                                    try
                                    {
                                        
                                        // Write tracking is turned off before removal, and the old
                                        // task object is then dropped.
                                        task.EnableWriteTrackingInfo = false;
                                        Current.TaskList.Remove(task);
                                    }
                                    catch (Exception ex)
                                    {
                                        TraceOut.Error(ex);
                                    }
                                    isReloaded = true;
                                    break;
                                }
                            }
                        }
                        // remove the plugin
                        foreach (Plugin p in Current.PluginList)
                        {
                            // The key comparison is ordinal and case-sensitive, and the loop
                            // breaks right after Remove for the same reason as above.
                            if (0 == string.Compare(p.Key, reloadedPluginKey, false))
                            {
                                Current.PluginList.Remove(p);
                                // AddPlugin adds these again from the newly loaded plugin.
                                Current.ReadOnlySettings.Remove(p.Key);
                                foreach (OptionTask optionItem in p.OptionItems)
                                {
                                    Current.OptionTaskList.Remove(optionItem);
                                }
                                foreach (Service serviceItem in p.ServiceItems)
                                {
                                    Current.ServiceList.Remove(serviceItem);
                                }
                                TraceOut.Info("Remove: Plugin (" + p.ToString() + ")");
                                break;
                            }

                        }
                        // add back newly loaded plugin
                        Current.AddPlugin(newPlugin);
                    }

                }

            }
            return isReloaded;
        }

        /// <summary>
        /// Load plug-in service assemblies.
        /// </summary>
        /// <param name="classAssemblyLocation">The directory location of an assembly associated with a plugin.</param>
        /// <param name="serviceKey">The key of the service associated with the plugin.</param>
        /// <returns>An assembly.</returns>
        public Assembly LoadServicePluginAssembly(String classAssemblyLocation, String serviceKey)
        {
            // LoadServicePluginAssembly resolves the service assembly in PluginDirectory or its
            // parent folder. It reuses an assembly already loaded from that exact path, or loads
            // it. It then registers the owning plug-in's read-only settings if they are missing.
            // Any exception is logged, and the assembly found before the exception is still
            // returned.
            Assembly newPluginAssembly = null;

            if (!String.IsNullOrEmpty(classAssemblyLocation))
            {
                String filePath = Path.Combine(Current.PluginDirectory, classAssemblyLocation);
                if (!File.Exists(filePath))
                {
                    //To comply with the OC depedency model, some plugins is placed in the plugins folder, but some are placed in the third party folder.
                    //For example, RxInspector.dll is placed in the third party folder, but its depedenct assemblies support.dll is placed in plugins folder.
                    filePath = Path.Combine(Current.PluginDirectory.Substring(0, Current.PluginDirectory.LastIndexOf('\\')), classAssemblyLocation);
                }

                if (File.Exists(filePath))
                {
                    try
                    {
                        Assembly[] listOfLoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                        foreach (Assembly assembly in listOfLoadedAssemblies)
                        {
                            // A dynamic assembly (e.g. the XmlSerializer's for a StringCollection setting) throws from Location.
                            if (!assembly.IsDynamic && assembly.Location == filePath)
                            {
                                newPluginAssembly = assembly;
                                break;
                            }
                        }
                        if (newPluginAssembly == null)
                        {
                            newPluginAssembly = Assembly.LoadFile(filePath);
                        }

                        // look up service key for readonlysettings 
                        String pluginKey = String.Empty;
                        if (_PluginInfor == null)
                        {
                            _PluginInfor = new PluginInformation();
                        }

                        PluginsInfor.ServiceInforRow serviceItem = _PluginInfor.GetServicesInfoByKey(serviceKey);
                        if (serviceItem != null)
                        {
                            pluginKey = serviceItem.PluginKey;
                            // The first plug-in with the matching key ends the loop on every
                            // branch. The steps below load the plug-in DLL again only when the
                            // cached row says it has read-only settings and none are registered
                            // yet.
                            foreach (Plugin p in Current.PluginList)
                            {
                                if (p.Key == pluginKey)
                                {
                                    // if already loaded, don't load again
                                    if (Current.ReadOnlySettings.ContainsKey(pluginKey))
                                    {
                                        break;
                                    }

                                    // look up the plugindllname here too
                                    PluginsInfor.PlugInInforRow pluginInfo = _PluginInfor.GetPluginInfor(pluginKey);
                                    if (pluginInfo == null || String.IsNullOrEmpty(pluginInfo.Name) || pluginInfo.HasReadOnlySettings == false)
                                    {
                                        break;
                                    }

                                    String pluginFileName = Path.Combine(Current.PluginDirectory, pluginInfo.Name + ".dll");
                                    if (!File.Exists(pluginFileName))
                                    {
                                        break;
                                    }

                                    // A fresh plug-in instance is loaded only to read its
                                    // settings, and the instance is not kept in PluginList.
                                    IReadOnlySettingsProvider readOnlyPlugin = Plugin.Load(pluginFileName) as IReadOnlySettingsProvider;

                                    if (readOnlyPlugin == null)
                                    {
                                        break;
                                    }

                                    IReadOnlySettings readOnlySettings = readOnlyPlugin.ReadOnlySettings;
                                    if (readOnlySettings == null)
                                    {
                                        break;
                                    }
                                    Current.ReadOnlySettings.Add(pluginKey, readOnlySettings);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        String strEx = String.Empty;
                        if (ex.InnerException != null)
                        {
                            strEx = String.Format("Failed to load services assembly file: \"{0}\" (Exception generated follows): {1}{2}", filePath, ex.Message, ex.InnerException.Message);
                        }
                        else
                        {
                            strEx = String.Format("Failed to load services assembly file: \"{0}\" (Exception generated follows): {1}", filePath, ex.Message);
                        }
                        TraceOut.Error(strEx);

                    }
                }
            }
            else
            {
                TraceOut.Error("No class assembly defined");
            }

            return newPluginAssembly;
        }

        public delegate void LockUIDelegate(Boolean lockUI);
        public event LockUIDelegate OnLockUI;
        /// <summary>
        /// LockUI only forwards the request to the host and does nothing when no handler is
        /// attached.
        /// </summary>
        public void LockUI(Boolean lockUI)
        {
            if (OnLockUI != null)
            {
                this.OnLockUI(lockUI);
            }
        }

        #region WritedTrackingDelegates
        /// <summary>
        /// The host shows the box. The overloads pass -1 as focusedButtonIdx when the caller gives
        /// no index.
        /// </summary>
        public delegate MessageBoxResult ShowMsgBoxDelegate(TaskUI taskUI, String messageText, MessageBoxButton buttonStyle, MessageBoxImage imageStyle, int focusedButtonIdx, Boolean promptShowAgain, out Boolean dontShowAgain);
        public event ShowMsgBoxDelegate OnShowMsgBox;
        public MessageBoxResult ShowMessageBox(TaskUI taskUI, String messageText, MessageBoxButton buttonStyle, MessageBoxImage imageStyle)
        {
            Boolean showAgain;
            // No "don't show again" prompt is requested, and its answer is discarded.
            return ShowMessageBox(taskUI, messageText, buttonStyle, imageStyle, -1, false, out showAgain);
        }
        public MessageBoxResult ShowMessageBox(TaskUI taskUI, String messageText, MessageBoxButton buttonStyle, MessageBoxImage imageStyle, out Boolean dontShowAgain)
        {
            // Only this public overload asks the host for a "don't show again" prompt and returns
            // the user's choice.
            return ShowMessageBox(taskUI, messageText, buttonStyle, imageStyle, -1, true, out dontShowAgain);
        }
        public MessageBoxResult ShowMessageBox(TaskUI taskUI, String messageText, MessageBoxButton buttonStyle, MessageBoxImage imageStyle, int focusedButtonIdx)
        {
            Boolean showAgain;
            return ShowMessageBox(taskUI, messageText, buttonStyle, imageStyle, focusedButtonIdx, false, out showAgain);
        }
        private MessageBoxResult ShowMessageBox(TaskUI taskUI, String messageText, MessageBoxButton buttonStyle, MessageBoxImage imageStyle, int focusedButtonIdx, Boolean promptShowAgain, out Boolean dontShowAgain)
        {
            // Without a handler the result is MessageBoxResult.None and dontShowAgain is false, so
            // callers must treat None as "not shown".
            MessageBoxResult result = MessageBoxResult.None;
            dontShowAgain = false;

            if (OnShowMsgBox != null)
            {
                result = this.OnShowMsgBox(taskUI, messageText, buttonStyle, imageStyle, focusedButtonIdx, promptShowAgain, out dontShowAgain);
            }
            return result;
        }

        public delegate void ShowOptionsDlgDelegate(Task callingTask);
        public event ShowOptionsDlgDelegate OnShowOptionsDlg;
        /// <summary>
        /// ShowOptionsDlg passes the calling task to the host and does nothing when no handler is
        /// attached.
        /// </summary>
        public void ShowOptionsDlg(Task callingTask)
        {
            if (OnShowOptionsDlg != null)
            {
                this.OnShowOptionsDlg(callingTask);
            }
        }
        #endregion WritedTrackingDelegates

        /// <summary>
        /// Get the plugin related with the task.
        /// </summary>
        /// <param name="taskKey">primary task key</param>
        /// <returns>plugin mapping the task key</returns>
        public Plugin GetPluginByTaskKey(String taskKey)
        {
            // The plug-in key comes from the cached information files and is then looked up in the
            // in-memory list. An unknown task gives an empty key, which no plug-in accepted by
            // AddPlugin can have, so the result is null.
            Plugin findPlugin = null;
            String pluginKey = String.Empty;

            pluginKey = GetPluginKey(taskKey);

            foreach (Plugin plugin in PluginList)
            {
                if (pluginKey == plugin.Key)
                {
                    findPlugin = plugin;
                    break;
                }
            }

            return findPlugin;
        }

        /// <summary>
        /// IsLauncherTaskInstalled treats LaunchPath as an executable name under the machine-wide
        /// App Paths registry key. It returns true only when that key's default value is a
        /// non-empty path to an existing file. Example: "tool.exe" opens App Paths\tool.exe and
        /// checks the path stored there.
        /// </summary>
        private Boolean IsLauncherTaskInstalled(LauncherTask launcherTask)
        {
            TraceOut.Info("--Beginning Check if launchertask {0} is installed", launcherTask.DisplayName);

            Boolean isInstalled = false;
            String subKeyString = String.Format(@"Software\Microsoft\Windows\CurrentVersion\App Paths\{0}", launcherTask.LaunchPath);
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(subKeyString);

            // get the launch path from the registry
            if (subKey != null)
            {
                string launchPath = subKey.GetValue(string.Empty) as string;

                if (!string.IsNullOrEmpty(launchPath))
                {
                    TraceOut.Info("{0} - Found launch path for \"{1}\": {2}", launcherTask.DisplayName, launcherTask.LaunchPath, launchPath);
                    isInstalled = File.Exists(launchPath);
                }
                else
                    TraceOut.Error("{0} - Launch path not found for \"{1}\"", launcherTask.DisplayName, launcherTask.LaunchPath);
                
                // The key is closed on both branches once it has been opened.
                subKey.Close();
            }
            else
                TraceOut.Error("{0} - Could not open reg key {1}", launcherTask.DisplayName, subKeyString);
            
            TraceOut.Info("--End Check if launchertask {0} is installed", launcherTask.DisplayName);

            return isInstalled;
        }

        /// <summary>
        /// A gray launcher with a URL opens that URL and gets no UI, so the method returns null.
        /// Otherwise an OnlyOnce task reuses its active UI, while other CreateKind values create a
        /// new UI on each selection. Each new UI is tracked and subscribed. A creation failure is
        /// logged and yields null without OnTaskSelected.
        /// </summary>
        private TaskUI SelectEmbeddedTask(EmbeddedTask embeddedItem, object parameter)
        {
            TaskUI selectedTaskUI = null;
            // GrayLauncher tasks ignore everything else and simply launch a process
            if (embeddedItem.IsGrayLauncher && !string.IsNullOrEmpty(embeddedItem.GrayURL))
            {
                TraceOut.Info("{0} - Attempting to launch...", embeddedItem.GrayURL);
                // Process.Start with a URL hands it to the shell, which opens it with the
                // registered handler.
                Process.Start(embeddedItem.GrayURL);
            }
            else
            {
                if (embeddedItem.CreateKind == CreateKind.OnlyOnce)
                {
                    selectedTaskUI = this._ActiveTaskUIList.Find(embeddedItem);
                }

                if (selectedTaskUI == null)
                {
                    if (this.OnEmbeddedTaskUIPreCreate != null)
                    {
                        this.OnEmbeddedTaskUIPreCreate(embeddedItem);
                    }
                    try
                    {
                        selectedTaskUI = TaskUI.CreateUI(embeddedItem);
                    }
                    catch (Exception ex)
                    {
                        TraceOut.Error(ex);
                        selectedTaskUI = null;
                    }
                    if (selectedTaskUI != null)
                    {
                        selectedTaskUI.PropertyChanged += new PropertyChangedEventHandler(TaskUIPropertyChangedHandler);
                        this._ActiveTaskUIList.Add(selectedTaskUI);
                    }
                    if (this.OnEmbeddedTaskUIPostCreate != null)
                    {
                        this.OnEmbeddedTaskUIPostCreate(selectedTaskUI);
                    }
                }
                if (selectedTaskUI != null)
                {
                    if (this.OnTaskSelected != null)
                    {
                        this.OnTaskSelected(selectedTaskUI);
                    }
                }

            }
            return selectedTaskUI;
        }

        /// <summary>
        /// Option UIs are always reused once created and are not subscribed to PropertyChanged.
        /// Exceptions from CreateUI are not caught here and reach the caller.
        /// </summary>
        private TaskUI SelectOptionTask(OptionTask optionTask, Object parameter)
        {
            TaskUI selectedTaskUI = this._ActiveOptionUIList.Find(optionTask);
            if (selectedTaskUI == null)
            {
                selectedTaskUI = TaskUI.CreateUI(optionTask);
                if (selectedTaskUI != null)
                {
                    this._ActiveOptionUIList.Add(selectedTaskUI);
                }
            }

            if (selectedTaskUI != null)
            {
                if (this.OnOptionTaskSelected != null)
                {
                    this.OnOptionTaskSelected(selectedTaskUI);
                }
            }
            return selectedTaskUI;
        }

        /// <summary>
        /// A content task's UI is reused when present in the active list. Otherwise it is created,
        /// subscribed and tracked, the same as an embedded task's UI.
        /// </summary>
        private TaskUI SelectContentTask(ContentTask contentTask, Object parameter)
        {
            TaskUI selectedTaskUI = this._ActiveTaskUIList.Find(contentTask);
            if (selectedTaskUI == null)
            {
                selectedTaskUI = TaskUI.CreateUI(contentTask);
                if (selectedTaskUI != null)
                {
                    selectedTaskUI.PropertyChanged += new PropertyChangedEventHandler(TaskUIPropertyChangedHandler);
                    this._ActiveTaskUIList.Add(selectedTaskUI);
                }
            }

            if (selectedTaskUI != null)
            {
                if (this.OnTaskSelected != null)
                {
                    this.OnTaskSelected(selectedTaskUI);
                }
            }

            return selectedTaskUI;
        }

        private TaskUI SelectGuidePageTask(GuidePageTask guidePageTask, Object parameter)
        {
            TaskUI selectedTaskUI = this._GuidePageUIList.Find(guidePageTask); 
            if (selectedTaskUI == null)
            {
                // The HTML settings are copied onto the task only when its UI is first created,
                // from the first CategoryHtmlList entry for its category. A reused UI keeps the
                // values it was built with.
                if (this.CategoryHtmlList != null && this.CategoryHtmlList.Count > 0)
                {
                    foreach(GuideSetting page in this.CategoryHtmlList)
                    {
                        if(page.CategoryName == guidePageTask.CategoryKey)
                        {
                            guidePageTask.bShowHtml = true;
                            guidePageTask.FullTypeName = page.FullTypeName;
                            guidePageTask.LocalHtmlPage = page.OffilePage;
                            break;
                        }
                    }
                }
                selectedTaskUI = TaskUI.CreateUI(guidePageTask);
                if (selectedTaskUI != null)
                {
                    selectedTaskUI.PropertyChanged += new PropertyChangedEventHandler(TaskUIPropertyChangedHandler);
                    // Do not put the Guide Page tasks into the Active Task list. Put it in the GuidePage list
                    this._GuidePageUIList.Add(selectedTaskUI);
                }
            }

            if (selectedTaskUI != null)
            {
                if (this.OnGuidePageTaskSelected != null)
                {
                    this.OnGuidePageTaskSelected(selectedTaskUI);
                }
            }
            return selectedTaskUI;
        }

        private void SelectMenuTask(MenuTask menuTask, object parameter)
        {
			// The three calls run in order on the calling thread, and no TaskUI is created. A null
			// menuTask skips them, but the event is still raised.
			if (menuTask != null)
			{
				menuTask.Initialize(parameter);
				menuTask.Execute();
				menuTask.Cleanup();
			}

			// Raise the OnMenuTaskSelected event.
			if (OnMenuTaskSelected != null)
			{
    			OnMenuTaskSelected(menuTask);
			}
        }

        /// <summary>
        /// These static routed commands are shared by every instance and are owned by the PluginMgr
        /// type. UI elements can raise them, and command bindings elsewhere handle them.
        /// </summary>
        public static RoutedCommand TaskClickedCommand = new RoutedCommand("TaskClicked", typeof(PluginMgr));
        public static RoutedCommand UnselectTaskClickedCommand = new RoutedCommand("UnselectTaskClicked", typeof(PluginMgr));
        public static RoutedCommand CategoryClickedCommand = new RoutedCommand("CategoryClicked", typeof(PluginMgr));
        public static RoutedCommand OptionTaskClickedCommand = new RoutedCommand("OptionTaskClicked", typeof(PluginMgr));
        public static RoutedCommand MenuTaskClickedCommand = new RoutedCommand("MenuTaskClicked", typeof(PluginMgr));
        public static RoutedCommand GuidePageTaskClickedCommand = new RoutedCommand("GuidePageTaskClicked", typeof(PluginMgr));

    }
}
