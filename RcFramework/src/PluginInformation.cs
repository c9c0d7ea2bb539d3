/*
 * Reads the plugin and icon caches from XML files in a per-user application data folder and
 * answers lookups against them. Each DataSet is loaded lazily on first use by its private property
 * and kept for the life of the instance, so later changes to the files are not seen. A missing
 * file just leaves the typed tables empty. The success tag is a separate empty file whose
 * existence alone marks a finished write. Every query is a linear LINQ scan using case-sensitive
 * ordinal string equality. Single-row queries return the first match or null; multi-row queries
 * return an array that may be empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Valletra.PluginFramework.InforDatasets;

namespace Valletra.PluginFramework
{
    /// <summary>
    /// The plugin information cache: PluginsInfor and IconsInfor, written by Plugin.SavePluginsInforIntoFiles as
    /// DataSet XML into RCFolderPathInAppData, read here (on first use) so that the next launch can add the plugins
    /// without loading them. The success tag is written once both files are written.
    /// </summary>
    public class PluginInformation
    {
        public static readonly String PluginsInforFileName = "PluginsInfor.xml";
        public static readonly String IconsInforFileName = "IconsInfor.xml";
        private const String SuccessTagFileName = "InforFiles.tag";

        private PluginsInfor _PluginsInfor;
        private IconsInfor _IconsInfor;

        public PluginInformation()
        {
            // CreateDirectory does nothing when the folder already exists; creating it here means
            // a later write of the tag file finds the folder in place.
            Directory.CreateDirectory(RCFolderPathInAppData);
        }

        /// <summary>
        /// The program's folder in the user's application data.
        /// </summary>
        public static String RCFolderPathInAppData
        {
            // Built from the current user's ApplicationData folder plus two fixed subfolder names,
            // and recomputed on each read rather than cached.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrofen", "RxCentral5"); }
        }

        public String PluginsInforFileFullName
        {
            get { return Path.Combine(RCFolderPathInAppData, PluginsInforFileName); }
        }

        public String IconsInforFileFullName
        {
            get { return Path.Combine(RCFolderPathInAppData, IconsInforFileName); }
        }

        private String SuccessTagFileFullName
        {
            get { return Path.Combine(RCFolderPathInAppData, SuccessTagFileName); }
        }

        public void WriteInfoFilesSuccessTag()
        {
            // Writes an empty file: only its existence is checked, so its content carries nothing.
            File.WriteAllText(SuccessTagFileFullName, String.Empty);
        }

        public Boolean IsSuccessWriteInfoFile()
        {
            return File.Exists(SuccessTagFileFullName);
        }

        private PluginsInfor Plugins
        {
            get
            {
                // The first access creates the DataSet and reads the file once. Later calls return
                // the same object, even if the file has changed since or was absent at the first
                // read.
                if (_PluginsInfor == null)
                {
                    _PluginsInfor = new PluginsInfor();
                    Read(_PluginsInfor, PluginsInforFileFullName);
                }
                return _PluginsInfor;
            }
        }

        private IconsInfor Icons
        {
            get
            {
                if (_IconsInfor == null)
                {
                    _IconsInfor = new IconsInfor();
                    Read(_IconsInfor, IconsInforFileFullName);
                }
                return _IconsInfor;
            }
        }

        // The typed tables give the schema, so the inline schema of the file is skipped.
        private static void Read(DataSet dataSet, String fileName)
        {
            if (File.Exists(fileName))
            {
                // IgnoreSchema reads into the typed tables' existing schema, so elements for
                // unknown tables or columns are dropped and values are converted to the declared
                // column types.
                dataSet.ReadXml(fileName, XmlReadMode.IgnoreSchema);
            }
        }

        public List<String> GetPluginNames()
        {
            // Names come in row order; a row without a Name yields an empty string, not null.
            return Plugins.PlugInInfor.Rows.Cast<PluginsInfor.PlugInInforRow>().Select(row => row.Name).ToList();
        }

        public String GetPluginVersion(String pluginName)
        {
            // Matches on Name, not Key. A null pluginName matches nothing, since GetString never
            // returns null, so the result is String.Empty.
            PluginsInfor.PlugInInforRow row = Plugins.PlugInInfor.Rows.Cast<PluginsInfor.PlugInInforRow>().FirstOrDefault(item => item.Name == pluginName);
            return (row == null) ? String.Empty : row.Version;
        }

        public PluginsInfor.PlugInInforDataTable GetPluginsInfor()
        {
            return Plugins.PlugInInfor;
        }

        public PluginsInfor.PlugInInforRow GetPluginInfor(String pluginKey)
        {
            return Plugins.PlugInInfor.Rows.Cast<PluginsInfor.PlugInInforRow>().FirstOrDefault(row => row.Key == pluginKey);
        }

        public PluginsInfor.TaskInforRow[] GetTasksInfor(String pluginKey)
        {
            return Plugins.TaskInfor.Rows.Cast<PluginsInfor.TaskInforRow>().Where(row => row.PluginKey == pluginKey).ToArray();
        }

        public PluginsInfor.TaskInforRow GetTaskInfor(String taskKey)
        {
            // Matches on task Key alone across all plugins; if two plugins share a task key, the
            // first row in table order wins.
            return Plugins.TaskInfor.Rows.Cast<PluginsInfor.TaskInforRow>().FirstOrDefault(row => row.Key == taskKey);
        }

        public PluginsInfor.ServiceInforRow[] GetServicesInfor(String pluginKey)
        {
            return Plugins.ServiceInfor.Rows.Cast<PluginsInfor.ServiceInforRow>().Where(row => row.PluginKey == pluginKey).ToArray();
        }

        public PluginsInfor.ServiceInforRow GetServicesInfoByKey(String serviceKey)
        {
            // Same rule as GetTaskInfor: the service key alone decides, and the first row wins.
            return Plugins.ServiceInfor.Rows.Cast<PluginsInfor.ServiceInforRow>().FirstOrDefault(row => row.Key == serviceKey);
        }

        public PluginsInfor.ContentTaskInforRow GetContentTaskInfor(String pluginKey, String taskKey)
        {
            return Find<PluginsInfor.ContentTaskInforRow>(Plugins.ContentTaskInfor, pluginKey, taskKey);
        }

        public PluginsInfor.EmbeddedTaskInforRow GetEmbeddedTaskInfor(String pluginKey, String taskKey)
        {
            return Find<PluginsInfor.EmbeddedTaskInforRow>(Plugins.EmbeddedTaskInfor, pluginKey, taskKey);
        }

        public PluginsInfor.OptionTaskInforRow GetOptionTaskInfo(String pluginKey, String taskKey)
        {
            return Find<PluginsInfor.OptionTaskInforRow>(Plugins.OptionTaskInfor, pluginKey, taskKey);
        }

        public PluginsInfor.MenuTaskInforRow GetMenuTaskInfor(String pluginKey, String taskKey)
        {
            return Find<PluginsInfor.MenuTaskInforRow>(Plugins.MenuTaskInfor, pluginKey, taskKey);
        }

        public PluginsInfor.GuidePageTaskInforRow GetGuidePageTaskInfor(String pluginKey, String taskKey)
        {
            return Find<PluginsInfor.GuidePageTaskInforRow>(Plugins.GuidePageTaskInfor, pluginKey, taskKey);
        }

        public PluginsInfor.LauncherTaskInforRow GetLauncherTaskInfor(String pluginKey, String taskKey)
        {
            return Find<PluginsInfor.LauncherTaskInforRow>(Plugins.LauncherTaskInfor, pluginKey, taskKey);
        }

        public PluginsInfor.FileAssociationRow[] GetFileAssociationsInfor(String pluginKey, String taskKey)
        {
            // Both keys must match. The result keeps table order and ignores the Priority column.
            return Plugins.FileAssociation.Rows.Cast<PluginsInfor.FileAssociationRow>().Where(row => row.PluginKey == pluginKey && row.TaskKey == taskKey).ToArray();
        }

        public IconsInfor.TaskIconsInforRow GetTaskInconInfor(String pluginKey, String taskKey)
        {
            // Icon lookups load IconsInfor.xml through the Icons property, separately from the
            // plugin file, so plugin lookups never read icon data.
            return Icons.TaskIconsInfor.Rows.Cast<IconsInfor.TaskIconsInforRow>().FirstOrDefault(row => row.PluginKey == pluginKey && row.TaskKey == taskKey);
        }

        public IconsInfor.GuidePageTaskIconsInforRow GetGuidePageTaskInconInfor(String pluginKey, String taskKey)
        {
            return Icons.GuidePageTaskIconsInfor.Rows.Cast<IconsInfor.GuidePageTaskIconsInforRow>().FirstOrDefault(row => row.PluginKey == pluginKey && row.TaskKey == taskKey);
        }

        private static T Find<T>(DataTable table, String pluginKey, String key) where T : PluginsInfor.KeyedRow
        {
            // Cast<T> expects every row to be a T, which holds for rows the typed table creates
            // through NewRowFromBuilder. A row matches only when PluginKey and Key are both equal
            // to the arguments.
            return table.Rows.Cast<T>().FirstOrDefault(row => row.PluginKey == pluginKey && row.Key == key);
        }
    }
}
