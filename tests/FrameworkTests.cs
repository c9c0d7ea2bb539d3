/*
 * Checks the plugin information cache, the frequent tasks list and the file associations against
 * real files. The constructor gives each test its own temporary folder and points XDG_CONFIG_HOME
 * at it, and Dispose deletes it again. WriteCache fills the plugin and icon datasets and writes
 * them with the success tag. The cache test then reads everything back through a fresh
 * PluginInformation. The frequent tasks test writes its XML by hand, and the associations test
 * uses no files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Valletra.PluginFramework;
using Valletra.PluginFramework.InforDatasets;
using Xunit;

namespace PelvaNia.Tests
{
    /// <summary>
    /// The plugin framework's plain classes: the plugin information cache, the frequent tasks file and the file
    /// associations. The application data folder is pointed at a fresh temporary folder (XDG_CONFIG_HOME, Linux).
    /// </summary>
    public class FrameworkTests : IDisposable
    {
        /// <summary>
        /// Ties the task, service and icon rows to their plugin row, and is the key the lookups ask
        /// for.
        /// </summary>
        private const string PluginKey = "{7C0E21D4-3B55-4E7A-9C1F-0A6B2D3E4F51}";
        private const string TaskKey = "449C3C1A-1A04-49d2-A69F-4A53A4D8F199";
        /// <summary>
        /// Icon bytes that both icon lookups must return unchanged.
        /// </summary>
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2 };
        private readonly string _appData;

        /// <summary>
        /// xUnit builds one instance per test, so each test gets a folder named with a new GUID.
        /// </summary>
        public FrameworkTests()
        {
            // Created first: the folder is not reported while it does not exist.
            _appData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rcfw-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
        }

        public void Dispose()
        {
            // The delete is recursive, so the cache files the tests wrote go with the folder.
            Directory.Delete(_appData, true);
        }

        // Fills the datasets as Plugin.SavePluginInformation does for a plugin with one task of each type (keys are
        // the type names), a service and the icons, then writes them as Plugin.SavePluginsInforIntoFiles does and
        // tags them as PluginMgr.FindPlugins does.
        private static void WriteCache()
        {
            // Used here only for the paths of the two cache files.
            PluginInformation info = new PluginInformation();
            PluginsInfor plugins = new PluginsInfor();
            IconsInfor icons = new IconsInfor();

            PluginsInfor.PlugInInforRow plugin = plugins.PlugInInfor.NewPlugInInforRow();
            plugin.Key = PluginKey;
            plugin.Name = "ValletraRCPluginRcTools";
            plugins.PlugInInfor.AddPlugInInforRow(plugin);

            // One task row per TaskTypeEnum value, keyed by its name, so the read-back can be
            // compared with Enum.GetNames in declaration order.
            foreach (TaskTypeEnum type in Enum.GetValues<TaskTypeEnum>())
            {
                PluginsInfor.TaskInforRow task = plugins.TaskInfor.NewTaskInforRow();
                task.Key = type.ToString();
                task.PluginKey = PluginKey;
                task.TaskType = (int)type;
                plugins.TaskInfor.AddTaskInforRow(task);
            }

            PluginsInfor.ServiceInforRow service = plugins.ServiceInfor.NewServiceInforRow();
            service.ClassAssemblyLocation = "RcBurnSupport.dll";
            service.Key = "RCEngine";
            service.PluginKey = PluginKey;
            service.StartupKind = (short)StartupKind.AfterStartup;
            plugins.ServiceInfor.AddServiceInforRow(service);

            IconsInfor.TaskIconsInforRow icon = icons.TaskIconsInfor.NewTaskIconsInforRow();
            icon.Icon = Png;
            icon.PluginKey = PluginKey;
            icon.TaskKey = "EmbeddedTask";
            icons.TaskIconsInfor.AddTaskIconsInforRow(icon);

            IconsInfor.GuidePageTaskIconsInforRow guideIcon = icons.GuidePageTaskIconsInfor.NewGuidePageTaskIconsInforRow();
            guideIcon.Icon = Png;
            guideIcon.PluginKey = PluginKey;
            guideIcon.TaskKey = "GuidePageTask";
            icons.GuidePageTaskIconsInfor.AddGuidePageTaskIconsInforRow(guideIcon);

            // The schema is written with the rows so that reading them back restores the typed
            // tables.
            plugins.WriteXml(info.PluginsInforFileFullName, XmlWriteMode.WriteSchema);
            icons.WriteXml(info.IconsInforFileFullName, XmlWriteMode.WriteSchema);
            // The success tag comes after both files, since the read-back checks it first.
            new PluginInformation().WriteInfoFilesSuccessTag();
        }

        [Fact]
        public void CacheWrittenBySaveReadsBackOnNextLaunch()
        {
            WriteCache();

            // Read back the way PluginMgr.AddPluginFromInforFile reads them.
            PluginInformation info = new PluginInformation();
            Assert.True(info.IsSuccessWriteInfoFile());
            Assert.Equal(new[] { "ValletraRCPluginRcTools" }, info.GetPluginNames());
            Assert.Equal(Enum.GetNames<TaskTypeEnum>(), info.GetTasksInfor(PluginKey).Select(task => task.Key));
            // Assert.Single returns the plugin's only service, which must be the very row found by
            // its key.
            Assert.Same(Assert.Single(info.GetServicesInfor(PluginKey)), info.GetServicesInfoByKey("RCEngine"));
            Assert.Equal(Png, info.GetTaskInconInfor(PluginKey, "EmbeddedTask").Icon);
            Assert.Equal(Png, info.GetGuidePageTaskInconInfor(PluginKey, "GuidePageTask").Icon);
        }

        [Fact]
        public void FrequentTasksListReadsOnlyTheGivenValues()
        {
            // The file is written before any list reads it, so the folder must exist first.
            Directory.CreateDirectory(PluginInformation.RCFolderPathInAppData);
            File.WriteAllText(Path.Combine(PluginInformation.RCFolderPathInAppData, "DefaultFrequentTasks.xml"),
                "<FrequentTasks>" +
                "<Task Key=\"" + TaskKey + "\" FrequentTasksPriority=\"256\" RunCount=\"7\"/>" +
                "<Task Key=\"BADF3284-E91C-4557-B751-94723EDE959B\" CategoryFeaturedTasksPriority=\"12\"/>" +
                "</FrequentTasks>");

            // The list is given only a file name and finds it in the folder above.
            FrequentTasksList list = new FrequentTasksList("DefaultFrequentTasks.xml");

            Assert.Equal(2, list.FrequentTasks.Count);
            FrequentTask first = list.FrequentTasks[0];
            Assert.Equal(TaskKey, first.Key);
            // Each Set flag tells whether the attribute was present, so an absent attribute can be
            // told apart from a given value.
            Assert.True(first.FrequentTasksPrioritySet);
            Assert.Equal(256u, first.FrequentTasksPriority);
            Assert.False(first.CategoryFeaturedTasksPrioritySet);
            Assert.True(first.RunCountSet);
            Assert.Equal(7, first.RunCount);
            FrequentTask second = list.FrequentTasks[1];
            Assert.False(second.FrequentTasksPrioritySet);
            Assert.True(second.CategoryFeaturedTasksPrioritySet);
            Assert.Equal(12, second.CategoryFeaturedTasksPriority);
            Assert.False(second.RunCountSet);

            // A missing file gives an empty list, not an exception.
            Assert.Empty(new FrequentTasksList("NoSuchFrequentTasks.xml").FrequentTasks);
        }

        [Fact]
        public void FileAssociationOfHigherPriorityWinsTheExtension()
        {
            FileAssociations associations = new FileAssociations();
            // Add returns true when the association is stored.
            Assert.True(associations.Add(new FileAssociation("iso", "burn", 1)));
            // The leading dot is optional and case is ignored, so this is the same extension; an
            // equal priority does not replace the first entry.
            Assert.False(associations.Add(new FileAssociation(".ISO", "copy", 1)));
            Assert.Equal("burn", associations.GetItem(".iso").TaskKey);

            // A higher priority replaces the entry, and the collection still holds only one.
            Assert.True(associations.Add(new FileAssociation(".iso", "copy", 2)));
            Assert.Equal("copy", associations.GetItem(".iso").TaskKey);
            Assert.Single(associations);
            // An extension with no association gives null.
            Assert.Null(associations.GetItem(".gi"));
        }
    }
}
