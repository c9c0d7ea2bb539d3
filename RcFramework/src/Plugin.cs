using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using UTrace;
using Valletra.PluginFramework.InforDatasets;

namespace Valletra.PluginFramework
{
	/// <summary>
	/// WPF UserControl that also carries a plugin's metadata and the lists of tasks, option tasks,
	/// services and categories it contributes. The lists start empty and are filled through their
	/// getters before SavePluginInformation reads them.
	/// </summary>
	public class Plugin : UserControl
	{
		#region Public Properties
		/// <summary>
		/// Stored as given. The saved rows use it to tie tasks, services, categories and icons back
		/// to their plugin, and Build uses it to name the registry subkey.
		/// </summary>
		public string Key
		{
			get { return _Key; }
			set { _Key = value; }
		}

		public string Build
		{
			get
			{
				// The cache test is on empty, not null, so a failed lookup leaves the field empty
				// and the registry is queried again on the next read.
				if (string.IsNullOrEmpty(_Build))
				{
					// The parent path under HKLM comes from the plugin manager. A null or empty
					// path skips the lookup, and Build returns an empty string unless it was set
					// directly.
					string RegKeyStr = PluginMgr.Current.PluginRegistryKey;
					if (!string.IsNullOrEmpty(RegKeyStr))
					{
						RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegKeyStr);
						if (regKey != null)
						{
							// Doubled braces in the format string escape to literal braces, so a
							// Key of abc opens the subkey {abc}.
							string pluginRegKeyStr = string.Format("{{{0}}}", this.Key);
							RegistryKey pluginKey = regKey.OpenSubKey(pluginRegKeyStr);
							if (pluginKey != null)
							{
								// The "as string" casts turn missing or non-string registry values
								// into null, and null is then treated as absent.
								string buildNumber = pluginKey.GetValue("BuildNumber") as string;
								string buildOEM = pluginKey.GetValue("BuildOEM") as string;
								// Example: BuildNumber 1234 with BuildOEM X gives "1234, X".
								// Without an OEM value the result is just 1234. Without a
								// BuildNumber the OEM value is ignored.
								if (!string.IsNullOrEmpty(buildNumber))
								{
									_Build = buildNumber;
									if (!string.IsNullOrEmpty(buildOEM))
									{
										_Build = string.Format("{0}, {1}", buildNumber, buildOEM);
									}
								}
								// Both keys are closed in inner-to-outer order once the values
								// have been read.
								pluginKey.Close();
							}
							regKey.Close();
						}
					}
				}
				return _Build;
			}
			set { _Build = value; }
		}

		public string Version
		{
			get
			{
				if (string.IsNullOrEmpty(_Version))
				{
					// Reads the file version resource of the assembly that defines the runtime
					// type, which is the subclass's assembly rather than this framework's. The
					// trimmed result is cached.
					FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(this.GetType().Assembly.Location);
					_Version = versionInfo.FileVersion.Trim();
				}
				return _Version;
			}
			set { _Version = value; }
		}

		public string DisplayName
		{
			get
			{
				if (string.IsNullOrEmpty(_Name))
				{
					// Falls back to the full display name of the runtime type's assembly when no
					// name has been assigned.
					_Name = this.GetType().Assembly.FullName;
				}
				return _Name;
			}
			set { _Name = value; }
		}

		public string Copyright
		{
			get
			{
				if (string.IsNullOrEmpty(_Copyright))
				{
					FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(this.GetType().Assembly.Location);
					// Same approach as Version: the trimmed LegalCopyright resource of the runtime
					// type's assembly, cached after the first read.
					_Copyright = versionInfo.LegalCopyright.Trim();
				}
				return _Copyright;
			}
			set { _Copyright = value; }
		}

		/// <summary>
		/// This and the three lists below are created in the constructor and never replaced. Only
		/// getters are exposed, so callers add items to the existing list.
		/// </summary>
		public List<Task> TaskItems
		{
			get { return _TaskItems; }
		}

		public List<OptionTask> OptionItems
		{
			get { return _OptionItems; }
		}

		public List<Service> ServiceItems
		{
			get { return _ServiceItems; }
		}

		public List<Category> CustomCategories
		{
			get { return _CustomCategories; }
		}

		/// <summary>
		/// Created on first access and shared by every Plugin. SavePluginInformation appends to it
		/// and SavePluginsInforIntoFiles serializes it.
		/// </summary>
		public static PluginsInfor PluginsInforDataset
		{
			get
			{
				if (_PluginsInforDataset == null)
				{
					_PluginsInforDataset = new PluginsInfor();
				}

				return _PluginsInforDataset;
			}
		}

		/// <summary>
		/// The icon counterpart of PluginsInforDataset, holding PNG-encoded task and guide-page
		/// icons, likewise shared and created lazily.
		/// </summary>
		public static IconsInfor IconsInforDataset
		{
			get
			{
				if (_IconsInforDataset == null)
				{
					_IconsInforDataset = new IconsInfor();
				}

				return _IconsInforDataset;
			}
		}
		#endregion

		#region Constructors
		public Plugin()
			: base()
		{
			_TaskItems = new List<Task>();
			_ServiceItems = new List<Service>();
			_OptionItems = new List<OptionTask>();
			_CustomCategories = new List<Category>();
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Returning DisplayName lets controls that render items through ToString show the plugin's
		/// name.
		/// </summary>
		public override string ToString()
		{
			return this.DisplayName;
		}

		/// <summary>
		/// Loads without recording anything into the shared datasets.
		/// </summary>
		public static Plugin Load(string assemblyPath)
		{
            return Load(assemblyPath, false);
		}

        /// <summary>
        /// Returns the created plugin, or null on any failure. Failures are logged rather than
        /// thrown.
        /// </summary>
        public static Plugin Load(string assemblyPath, bool savePluginInfor)
		{
			Plugin plugin = null;

			try
			{
				// LoadFile loads the assembly from exactly this path.
				Assembly assembly = Assembly.LoadFile(assemblyPath);
				object[] attrs = assembly.GetCustomAttributes(false);

				bool bFoundAttrPluginClassType = false;
				//look for attribute of type PluginClassType
				foreach (object attr in attrs)
				{
					// Only the first PluginClassType attribute is used, because every path through
					// this branch ends in break.
					if (attr is PluginClassType)
					{
						bFoundAttrPluginClassType = true;
						PluginClassType att = (PluginClassType)attr;

						// CreateInstance returns null when the named type is not found in this
						// assembly. The "as" cast also yields null when the created object is not
						// a Plugin.
						plugin = assembly.CreateInstance(att.PluginType.FullName) as Plugin;

						if (!savePluginInfor)
						{
							break;
						}

						// If plug-ins are to be saved into plugins information files, get the file information first, then call SavePluginInformation() defined below
						FileInfo pluginFileInfor = new FileInfo(assemblyPath);
						// A fresh PluginInformation replaces any previous one on each saving load.
						// SavePluginsInforIntoFiles later takes its output paths from it.
						_PluginInfor = new PluginInformation();
						// Strips only the last extension, so Foo.Bar.dll is recorded as Foo.Bar.
						SavePluginInformation(pluginFileInfor.Name.Substring(0, pluginFileInfor.Name.LastIndexOf('.')), plugin);

						break;
					}
				}

				if (!bFoundAttrPluginClassType)
				{
					// An assembly without the attribute is logged here, and plugin stays null.
					TraceOut.Error("Failed to load plugin: \"{0}\" (Could not find attribute of type PluginClassType. Perhaps wrong version of RcFramework or RxCommonUI?)", assemblyPath);
				}
			}
			catch (Exception ex)
			{
				TraceOut.Error("Failed to load plugin: \"{0}\" (Exception generated follows)", assemblyPath);
				TraceOut.Error(ex);

				// Reflection wraps exceptions thrown by a constructor in a
				// TargetInvocationException, so the inner exception carries the real cause and is
				// logged on its own.
				if (ex.InnerException != null)
				{
					TraceOut.Error(ex.InnerException);
				}

				plugin = null;
			}

			return plugin;
		}

		#endregion

		#region Private Functions
		/// <summary>
		/// Save plugin, guide page task, content task, option task, menu task, service, category and launcher task
		/// information into data tables of PluginsInfor and IconsInfor
		/// </summary>
		/// <param name="pluginName"> Name of plugin file </param>
		/// <param name="pluginItem"> Object of loaded plugin </param>
		private static void SavePluginInformation(string pluginName, Plugin pluginItem)
		{
			TraceOut.Info("Begin to add attributes of plugin named {0} into plugins information files.", pluginName);

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			MemoryStream stream = new MemoryStream();

			// Every table comes from the static datasets and rows are only appended, never
			// cleared. Saving the same plugin twice therefore adds its rows twice.
			PluginsInfor.PlugInInforDataTable pluginsInformationPlugin = PluginsInforDataset.PlugInInfor;
			PluginsInfor.GuidePageTaskInforDataTable pluginsInformationGuidePageTask = PluginsInforDataset.GuidePageTaskInfor;
			IconsInfor.GuidePageTaskIconsInforDataTable iconsInformationGuidePageTask = IconsInforDataset.GuidePageTaskIconsInfor;
			PluginsInfor.PlugInInforRow plugin;
			PluginsInfor.CustomcategoriesInforDataTable customCategoryInformation = PluginsInforDataset.CustomcategoriesInfor;
			PluginsInfor.MenuTaskInforDataTable menuTaskInformation = PluginsInforDataset.MenuTaskInfor;
			PluginsInfor.CustomcategoriesInforRow customCategory;
			
			string pluginKey = pluginItem.Key;

			// Save plug-in information
			if (pluginItem != null)
			{
				plugin = pluginsInformationPlugin.NewPlugInInforRow();
				plugin.Build = pluginItem.Build;
				plugin.CopyRight = pluginItem.Copyright;
				plugin.DisplayName = pluginItem.DisplayName;
				// Records whether the plugin object also implements IReadOnlySettingsProvider.
				if (pluginItem as IReadOnlySettingsProvider != null)
				{
					plugin.HasReadOnlySettings = true;
				}
				else
				{
					plugin.HasReadOnlySettings = false;
				}
				plugin.Key = pluginKey;
				plugin.Name = pluginName;
				plugin.Version = pluginItem.Version;
				pluginsInformationPlugin.AddPlugInInforRow(plugin);
			}

			// Save custom category information
			foreach (Category item in pluginItem.CustomCategories)
			{
				customCategory = customCategoryInformation.NewCustomcategoriesInforRow();
				customCategory.CategoryKey = item.Key;
				customCategory.PluginKey = pluginItem.Key;
				customCategoryInformation.AddCustomcategoriesInforRow(customCategory);
			}

			// Save task information
			foreach (Task item in pluginItem.TaskItems)
			{
				if (item != null)
				{
					ContentTask contentTaskItem = item as ContentTask;
					// Defaulting ClassAssembly before saving means the content row stores the
					// plugin's own assembly file name when the task named none.
					if (contentTaskItem != null && contentTaskItem.ClassAssembly == null)
					{
						contentTaskItem.ClassAssembly = pluginItem.GetType().Assembly;
					}

					// Every non-null task gets its generic task row, its file-association rows and
					// its icon row first. The kind-specific branches below then add their extra
					// rows. The static fields are passed by ref, and the callee reads its tables
					// from them.
					SaveTaskInformation(pluginName, pluginItem, item, ref _PluginsInforDataset, ref _IconsInforDataset);

					EmbeddedTask embeddedTaskItem = item as EmbeddedTask;
					if (embeddedTaskItem != null)
					{
						// An embedded task gets a content row and an embedded row.
						SaveContentTaskInformation(pluginKey, (ContentTask) item, ref _PluginsInforDataset);
						SaveEmbeddedTaskInformation(pluginKey, (EmbeddedTask) item, ref _PluginsInforDataset);
					}

					GuidePageTask guidePageTaskItem = item as GuidePageTask;
					if (guidePageTaskItem != null)
					{
						// A guide-page task likewise gets a content row plus its guide-page and
						// icon rows.
						SaveContentTaskInformation(pluginKey, (ContentTask)item, ref _PluginsInforDataset);
						SaveGuidePageTaskInformation(pluginKey, (GuidePageTask) item, ref _PluginsInforDataset, ref _IconsInforDataset);
					}

					// A plain content task that is neither embedded nor guide-page still gets its
					// content row here, since the branches above did not write one.
					if (contentTaskItem != null && embeddedTaskItem == null && guidePageTaskItem == null)
					{
						SaveContentTaskInformation(pluginKey, contentTaskItem, ref _PluginsInforDataset);
					}

					// The launcher and menu checks are independent of the content branches, so a
					// task that matches several kinds gets a row for each.
					LauncherTask launcherTaskItem = item as LauncherTask;
					if (launcherTaskItem != null)
					{
						SaveLauncherTaskInformation(pluginKey, (LauncherTask) item, ref _PluginsInforDataset);
					}

					MenuTask menuTaskItem = item as MenuTask;
					if (menuTaskItem != null)
					{
						SaveMenuTaskInformation(pluginKey, (MenuTask) item, ref _PluginsInforDataset);
					}
				}
			}

			// Save option task information
			foreach (OptionTask item in pluginItem.OptionItems)
			{
				if (item != null)
				{
					// If class assembly of option task is null, set it to class assembly of plug-in
					ContentTask contentTaskItem = item;
					if (contentTaskItem != null && contentTaskItem.ClassAssembly == null)
					{
						contentTaskItem.ClassAssembly = pluginItem.GetType().Assembly;
					}

					// Each option task ends up with three rows: the generic task row, a content
					// row and an option row.
					SaveTaskInformation(pluginName, pluginItem, item, ref _PluginsInforDataset, ref _IconsInforDataset);
					SaveContentTaskInformation(pluginKey, item, ref _PluginsInforDataset);
					SaveOptionTaskInformation(pluginKey, item, ref _PluginsInforDataset);
				}
			}

			// Save service information
			foreach (Service item in pluginItem.ServiceItems)
			{
				if (item != null)
				{
					// If class assembly of service is null, set it to class assembly of plug-in
					if (item != null && item.ClassAssembly == null)
					{
						item.ClassAssembly = pluginItem.GetType().Assembly;
					}

					// Services get only a service row, with no task, content or icon rows.
					SaveServiceInformation(pluginKey, item, ref _PluginsInforDataset);
				}
			}
			
			TraceOut.Info("End to add attributes of plugin named {0} into plugins information files.", pluginName);
		}

		/// <summary>
		/// Save all plug-ins information into plugins information files
		/// </summary>
		public static void SavePluginsInforIntoFiles()
		{
			TraceOut.Info("Begin to save attributes of all plugins into plugins information files.");
			// Creates default paths when no saving load has happened yet, for example when every
			// plugin was loaded with saving off.
			if (_PluginInfor == null)
				_PluginInfor = new PluginInformation();
			// WriteSchema embeds each dataset's schema in its file, so the XML can be read back
			// into tables of the same shape.
			PluginsInforDataset.WriteXml(_PluginInfor.PluginsInforFileFullName, System.Data.XmlWriteMode.WriteSchema);
			IconsInforDataset.WriteXml(_PluginInfor.IconsInforFileFullName, System.Data.XmlWriteMode.WriteSchema);
			TraceOut.Info("End to save attributes of all plugins into plugins information files.");
		}

		/// <summary>
		/// Save task information into specified plugins information dataset and icons information dataset
		/// </summary>
		/// <param name="pluginName"> Name of plugin file </param>
		/// <param name="pluginItem"> Object of loaded plugin </param>
		/// <param name="taskItem"> Object of loaded task </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		/// <param name="iconsInformation"> Information dataset object of icons </param>
		private static void SaveTaskInformation(string pluginName, Plugin pluginItem, Task taskItem, ref PluginsInfor pluginsInformation, ref IconsInfor iconsInformation)
		{
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			MemoryStream stream = new MemoryStream();

			PluginsInfor.TaskInforDataTable pluginsInformationTask = pluginsInformation.TaskInfor;
			PluginsInfor.TaskInforRow task;
			IconsInfor.TaskIconsInforDataTable iconsInformationTask = iconsInformation.TaskIconsInfor;
			IconsInfor.TaskIconsInforRow icon;
			PluginsInfor.FileAssociationDataTable pluginsInformationFileAssociation = pluginsInformation.FileAssociation;
			PluginsInfor.FileAssociationRow fileAssociation;

			// One row per non-null association, each linking an extension and its priority,
			// converted to int, to this task and plugin.
			foreach (FileAssociation item in taskItem.FileAssociationList)
			{
				if (item != null)
				{
					fileAssociation = pluginsInformationFileAssociation.NewFileAssociationRow();
					fileAssociation.Extension = item.Extension;
					fileAssociation.PluginKey = pluginItem.Key;
					fileAssociation.Priority = Convert.ToInt32(item.Priority);
					fileAssociation.TaskKey = taskItem.Key;
					pluginsInformationFileAssociation.AddFileAssociationRow(fileAssociation);
				}
			}

			if (taskItem != null)
			{
				// A single task row carries the fields shared by all kinds. The enum-like fields
				// are converted to int or short columns.
				task = pluginsInformationTask.NewTaskInforRow();
				task.CategoryKey = taskItem.CategoryKey;
				task.CategoryFeaturedTasksPriority = taskItem.CategoryFeaturedTasksPriority;
				task.Description = taskItem.Description;
				task.DisplayName = taskItem.DisplayName;
				task.FrequentTasksPriority = Convert.ToInt32(taskItem.FrequentTasksPriority);
				task.IsLauncher = taskItem.IsLauncher;
				task.Key = taskItem.Key;
				task.MenuDisplayName = taskItem.MenuDisplayName;
				task.NeedsAttention = taskItem.NeedsAttention;
				task.PluginKey = pluginItem.Key;
				task.PluginName = pluginName;
				task.Priority = Convert.ToInt32(taskItem.Priority);
				task.ShowInFrequentTasksList = taskItem.ShowInFrequentTasksList;
				task.ShowInMenus = taskItem.ShowInMenus;
				task.State = Convert.ToInt16(taskItem.State);

				// An explicit SubCategoryKey takes precedence over the SubCategory object's key.
				// With neither, the column is left unset.
				if (!string.IsNullOrEmpty(taskItem.SubCategoryKey))
				{
					task.SubCategoryKey = taskItem.SubCategoryKey;
				}
				else if(taskItem.SubCategory != null)
				{
					task.SubCategoryKey = taskItem.SubCategory.Key;
				}

				// The first matching type wins. For example, an option task is also a ContentTask
				// but is recorded as OptionTask because that test comes first. A task matching
				// none of these types leaves TaskType unset.
				if (taskItem as EmbeddedTask != null)
				{
					task.TaskType = (int)TaskTypeEnum.EmbeddedTask;
				}
				else if (taskItem as OptionTask != null)
				{
					task.TaskType = (int)TaskTypeEnum.OptionTask;
				}
				else if (taskItem as MenuTask != null)
				{
					task.TaskType = (int)TaskTypeEnum.MenuTask;
				}
				else if (taskItem as GuidePageTask != null)
				{
					task.TaskType = (int)TaskTypeEnum.GuidePageTask;
				}
				else if (taskItem as ContentTask != null)
				{
					task.TaskType = (int)TaskTypeEnum.ContentTask;
				}
				else if (taskItem as LauncherTask != null)
				{
					task.TaskType = (int)TaskTypeEnum.LauncherTask;
				}

				task.TrialFeatureName = taskItem.TrialFeatureName;

				pluginsInformationTask.AddTaskInforRow(task);
			}

			// The icon brush's image is encoded as a single-frame PNG, and the bytes are stored
			// with the image source's string form as its name.
			if (taskItem.Icon != null)
			{
				icon = iconsInformationTask.NewTaskIconsInforRow();

				encoder = new PngBitmapEncoder();
				stream = new MemoryStream();

				encoder.Frames.Add(BitmapFrame.Create((taskItem.Icon as ImageBrush).ImageSource as BitmapSource));
				encoder.Save(stream);
				stream.Flush();
				icon.Icon = stream.ToArray();
				icon.IconName = (taskItem.Icon as ImageBrush).ImageSource.ToString();
				icon.PluginKey = pluginItem.Key;
				icon.TaskKey = taskItem.Key;
				iconsInformationTask.AddTaskIconsInforRow(icon);
				stream.Close();
			}
		}

		/// <summary>
		/// Save content task information into specified plugins information dataset
		/// </summary>
		/// <param name="pluginKey"> Key string of plugin </param>
		/// <param name="contentTask"> Object of loaded content task </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		private static void SaveContentTaskInformation(string pluginKey, ContentTask contentTask, ref PluginsInfor pluginsInformation)
		{
			PluginsInfor.ContentTaskInforDataTable pluginsInformationContentTask = pluginsInformation.ContentTaskInfor;

			if (contentTask != null)
			{
				PluginsInfor.ContentTaskInforRow item = pluginsInformationContentTask.NewContentTaskInforRow();

				// Only the file name is kept, so an assembly at C:\Plugins\Foo.dll is recorded as
				// Foo.dll and the folder is dropped.
				if (contentTask.ClassAssembly != null)
				{
					FileInfo taskAssemblyFileInfo = new FileInfo(contentTask.ClassAssembly.Location);
					item.ClassAssemblyLocation = taskAssemblyFileInfo.Name;
				}
				item.ClassName = contentTask.ClassName;
				// A null ContentUri leaves the column unset instead of storing an empty string.
				if (contentTask.ContentUri != null)
				{
					item.ContentUri = contentTask.ContentUri.ToString();
				}
				item.Key = contentTask.Key;
				item.PluginKey = pluginKey;
				item.ProjectSaveEnabled = contentTask.ProjectSaveEnabled;
				pluginsInformationContentTask.AddContentTaskInforRow(item);
			}
		}

		/// <summary>
		/// Save option task information into specified plugins information dataset
		/// </summary>
		/// <param name="pluginKey"> Key string of plugin </param>
		/// <param name="optionTask"> Object of loaded option task </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		private static void SaveOptionTaskInformation(string pluginKey, OptionTask optionTask, ref PluginsInfor pluginsInformation)
		{
			PluginsInfor.OptionTaskInforDataTable pluginsInformationOptionTask = pluginsInformation.OptionTaskInfor;

			if (optionTask != null)
			{
				PluginsInfor.OptionTaskInforRow item = pluginsInformationOptionTask.NewOptionTaskInforRow();
				item.Key = optionTask.Key;
				item.PluginKey = pluginKey;

				// Joins the keys with semicolons: A, B, C becomes "A;B;C". While the joined string
				// is still empty, a key replaces it rather than being appended, so "", B gives
				// "B".
				string TaskKeysString = string.Empty;
				foreach (string taskKeyItem in optionTask.TaskKeys)
				{
					if (string.IsNullOrEmpty(TaskKeysString))
					{
						TaskKeysString = taskKeyItem;
					}
					else
					{
						TaskKeysString = TaskKeysString + ";" + taskKeyItem;
					}
				}

				// With no keys the TaskKeys column stays unset.
				if (!string.IsNullOrEmpty(TaskKeysString))
				{
					item.TaskKeys = TaskKeysString;
				}
				pluginsInformationOptionTask.AddOptionTaskInforRow(item);
			}
		}

		/// <summary>
		/// Save embedded task information into specified plugins information dataset
		/// </summary>
		/// <param name="pluginKey"> Key string of plugin </param>
		/// <param name="embeddedTask"> Object of loaded embedded task </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		private static void SaveEmbeddedTaskInformation(string pluginKey, EmbeddedTask embeddedTask, ref PluginsInfor pluginsInformation)
		{
			PluginsInfor.EmbeddedTaskInforDataTable pluginsInformationEmbeddedTask = pluginsInformation.EmbeddedTaskInfor;

			if (embeddedTask != null)
			{
				PluginsInfor.EmbeddedTaskInforRow item = pluginsInformationEmbeddedTask.NewEmbeddedTaskInforRow();
				item.AddToActiveList = embeddedTask.AddToActiveList;
				item.BusyText = embeddedTask.BusyText;
				// The create kind is stored as a short.
				item.CreateKind = Convert.ToInt16(embeddedTask.CreateKind);
				item.Key = embeddedTask.Key;
				item.LongName = embeddedTask.LongName;
				item.PluginKey = pluginKey;
				pluginsInformationEmbeddedTask.AddEmbeddedTaskInforRow(item);
			}
		}

		/// <summary>
		/// Save service information into specified plugins information dataset
		/// </summary>
		/// <param name="pluginKey"> Key string of plugin </param>
		/// <param name="service"> Object of loaded service </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		private static void SaveServiceInformation(string pluginKey, Service service, ref PluginsInfor pluginsInformation)
		{
			PluginsInfor.ServiceInforDataTable pluginsInformationService = pluginsInformation.ServiceInfor;

			if (service != null)
			{
				PluginsInfor.ServiceInforRow item = pluginsInformationService.NewServiceInforRow();
				// As with content tasks, only the assembly's file name is recorded.
				if (service.ClassAssembly != null)
				{
					FileInfo taskAssemblyFileInfo = new FileInfo(service.ClassAssembly.Location);
					item.ClassAssemblyLocation = taskAssemblyFileInfo.Name;
				}
				item.ClassName = service.ClassName;
				item.IsStarted = service.IsStarted;
				item.Key = service.Key;
				item.PluginKey = pluginKey;
				// The startup kind is stored as a short.
				item.StartupKind = Convert.ToInt16(service.StartupKind);
				pluginsInformationService.AddServiceInforRow(item);
			}
		}

		/// <summary>
		/// Save guide page task information into specified plugins information dataset and icons information dataset
		/// </summary>
		/// <param name="pluginKey"> Key string of plugin </param>
		/// <param name="guidePageTask"> Object of loaded guide page task </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		/// <param name="iconsInformation"> Information dataset object of icons </param>
		private static void SaveGuidePageTaskInformation(string pluginKey, GuidePageTask guidePageTask, ref PluginsInfor pluginsInformation, ref IconsInfor iconsInformation)
		{
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			MemoryStream stream = new MemoryStream();

			PluginsInfor.GuidePageTaskInforDataTable pluginsInformationGuidePageTask = pluginsInformation.GuidePageTaskInfor;
			PluginsInfor.GuidePageTaskInforRow task;
			IconsInfor.GuidePageTaskIconsInforDataTable iconsInformationGuidePageTask = iconsInformation.GuidePageTaskIconsInfor;

			if (guidePageTask != null)
			{
				task = pluginsInformationGuidePageTask.NewGuidePageTaskInforRow();
				task.Description = guidePageTask.Description;
				task.DisplayName = guidePageTask.DisplayName;
				task.HelpFile = guidePageTask.HelpFile;
				task.HelpTopic = guidePageTask.HelpTopic;
				task.Key = guidePageTask.Key;
				task.PluginKey = pluginKey;

				// The guide-page row is added before its icon, and the icon row is written only
				// when the task has an icon.
				pluginsInformationGuidePageTask.AddGuidePageTaskInforRow(task);

				if (guidePageTask.Icon != null)
				{
					IconsInfor.GuidePageTaskIconsInforRow icon = iconsInformationGuidePageTask.NewGuidePageTaskIconsInforRow();

					encoder = new PngBitmapEncoder();
					stream = new MemoryStream();

					// Same PNG encoding as in SaveTaskInformation, but the row goes into the
					// guide-page icon table keyed by this task.
					encoder.Frames.Add(BitmapFrame.Create((guidePageTask.Icon as ImageBrush).ImageSource as BitmapSource));
					encoder.Save(stream);
					stream.Flush();
					icon.Icon = stream.ToArray();
					icon.IconName = (guidePageTask.Icon as ImageBrush).ImageSource.ToString();
					icon.PluginKey = pluginKey;
					icon.TaskKey = guidePageTask.Key;
					iconsInformationGuidePageTask.AddGuidePageTaskIconsInforRow(icon);
					stream.Close();
				}

			}
		}

		/// <summary>
		/// Save launcher task information into specified plugins information dataset
		/// </summary>
		/// <param name="pluginKey"> Key string of plugin </param>
		/// <param name="launcherTask"> Object of loaded launcher task </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		private static void SaveLauncherTaskInformation(string pluginKey, LauncherTask launcherTask, ref PluginsInfor pluginsInformation)
		{
			PluginsInfor.LauncherTaskInforDataTable pluginsInformationLauncherTask = pluginsInformation.LauncherTaskInfor;

			if (launcherTask != null)
			{
				PluginsInfor.LauncherTaskInforRow item = pluginsInformationLauncherTask.NewLauncherTaskInforRow();
				// Stores the launch path and arguments as given.
				item.CommandLineArguments = launcherTask.CommandLineArguments;
				item.Key = launcherTask.Key;
				item.LaunchPath = launcherTask.LaunchPath;
				item.PluginKey = pluginKey;
				pluginsInformationLauncherTask.AddLauncherTaskInforRow(item);
			}
		}

		/// <summary>
		/// Save menu task information into specified plugins information dataset
		/// </summary>
		/// <param name="pluginKey"> Key string of plugin </param>
		/// <param name="menuTask"> Object of loaded menu task </param>
		/// <param name="pluginsInformation"> Information dataset object of plugins </param>
		private static void SaveMenuTaskInformation(string pluginKey, MenuTask menuTask, ref PluginsInfor pluginsInformation)
		{
			PluginsInfor.MenuTaskInforDataTable pluginsInformationMenuTask = pluginsInformation.MenuTaskInfor;

			if (menuTask != null)
			{
				PluginsInfor.MenuTaskInforRow item = pluginsInformationMenuTask.NewMenuTaskInforRow();
				// Display options are stored as a short.
				item.DisplayOptions = Convert.ToInt16(menuTask.DisplayOptions);
				item.Key = menuTask.Key;
				item.PluginKey = pluginKey;
				pluginsInformationMenuTask.AddMenuTaskInforRow(item);
			}
		}
		#endregion
		#region Private Fields
		/// <summary>
		/// Has no default. Both Build's registry subkey and every saved row's plugin key come from
		/// here.
		/// </summary>
		private string _Key;
		/// <summary>
		/// This and the next three start empty, which their getters treat as "not computed yet".
		/// </summary>
		private string _Name = string.Empty;
		private string _Copyright = string.Empty;
		private string _Build = string.Empty;
		private string _Version = string.Empty;
		private List<Task> _TaskItems;
		private List<Service> _ServiceItems;
		private List<OptionTask> _OptionItems;
		private List<Category> _CustomCategories;
		/// <summary>
		/// Supplies the output file paths. It is replaced on each saving load, or created by
		/// SavePluginsInforIntoFiles if still null.
		/// </summary>
		private static PluginInformation _PluginInfor;
		/// <summary>
		/// Backing field for the shared dataset properties. It is also passed by ref to the Save
		/// helpers.
		/// </summary>
		private static PluginsInfor _PluginsInforDataset;
		private static IconsInfor _IconsInforDataset;
		#endregion
	}
}
