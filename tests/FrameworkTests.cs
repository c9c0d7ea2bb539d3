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
        private const string PluginKey = "{7C0E21D4-3B55-4E7A-9C1F-0A6B2D3E4F51}";
        private const string TaskKey = "449C3C1A-1A04-49d2-A69F-4A53A4D8F199";
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2 };
        private readonly string _appData;

        public FrameworkTests()
        {
            // Created first: the folder is not reported while it does not exist.
            _appData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rcfw-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
        }

        public void Dispose()
        {
            Directory.Delete(_appData, true);
        }

        // Fills the datasets as Plugin.SavePluginInformation does for a plugin with one task of each type (keys are
        // the type names) whose optional strings are null, then writes them as Plugin.SavePluginsInforIntoFiles does
        // and tags them as PluginMgr.FindPlugins does.
        private static void WriteCache()
        {
            PluginInformation info = new PluginInformation();
            PluginsInfor plugins = new PluginsInfor();
            IconsInfor icons = new IconsInfor();

            PluginsInfor.PlugInInforRow plugin = plugins.PlugInInfor.NewPlugInInforRow();
            plugin.Build = null;
            plugin.CopyRight = "(c) Valletra";
            plugin.DisplayName = "Disc tools";
            plugin.HasReadOnlySettings = false;
            plugin.Key = PluginKey;
            plugin.Name = "ValletraRCPluginRcTools";
            plugin.Version = "5.0.1.2";
            plugins.PlugInInfor.AddPlugInInforRow(plugin);

            PluginsInfor.CustomcategoriesInforRow category = plugins.CustomcategoriesInfor.NewCustomcategoriesInforRow();
            category.CategoryKey = "Tools";
            category.PluginKey = PluginKey;
            plugins.CustomcategoriesInfor.AddCustomcategoriesInforRow(category);

            foreach (TaskTypeEnum type in Enum.GetValues<TaskTypeEnum>())
            {
                string key = type.ToString();
                PluginsInfor.TaskInforRow task = plugins.TaskInfor.NewTaskInforRow();
                task.CategoryKey = "Tools";
                task.CategoryFeaturedTasksPriority = 2;
                task.Description = null;
                task.DisplayName = "Task " + key;
                task.FrequentTasksPriority = 0x100;
                task.IsLauncher = type == TaskTypeEnum.LauncherTask;
                task.Key = key;
                task.MenuDisplayName = null;
                task.NeedsAttention = false;
                task.PluginKey = PluginKey;
                task.PluginName = plugin.Name;
                task.Priority = 5;
                task.ShowInFrequentTasksList = true;
                task.ShowInMenus = true;
                task.State = 0;
                task.SubCategoryKey = null;
                task.TaskType = (int)type;
                task.TrialFeatureName = null;
                plugins.TaskInfor.AddTaskInforRow(task);

                if (type != TaskTypeEnum.MenuTask && type != TaskTypeEnum.LauncherTask)
                {
                    PluginsInfor.ContentTaskInforRow content = plugins.ContentTaskInfor.NewContentTaskInforRow();
                    content.ClassAssemblyLocation = "ValletraRCPluginRcTools.dll";
                    content.ClassName = "Valletra.RCPlugin.RcTools." + key;
                    content.Key = key;
                    content.PluginKey = PluginKey;
                    content.ProjectSaveEnabled = type == TaskTypeEnum.ContentTask;
                    plugins.ContentTaskInfor.AddContentTaskInforRow(content);
                }
            }

            PluginsInfor.EmbeddedTaskInforRow embedded = plugins.EmbeddedTaskInfor.NewEmbeddedTaskInforRow();
            embedded.AddToActiveList = true;
            embedded.BusyText = null;
            embedded.CreateKind = (short)CreateKind.Multiple;
            embedded.Key = "EmbeddedTask";
            embedded.LongName = null;
            embedded.PluginKey = PluginKey;
            plugins.EmbeddedTaskInfor.AddEmbeddedTaskInforRow(embedded);

            PluginsInfor.OptionTaskInforRow option = plugins.OptionTaskInfor.NewOptionTaskInforRow();
            option.Key = "OptionTask";
            option.PluginKey = PluginKey;
            plugins.OptionTaskInfor.AddOptionTaskInforRow(option);

            PluginsInfor.MenuTaskInforRow menu = plugins.MenuTaskInfor.NewMenuTaskInforRow();
            menu.DisplayOptions = (short)MenuTask.DisplayOption.DisplayOnUI;
            menu.Key = "MenuTask";
            menu.PluginKey = PluginKey;
            plugins.MenuTaskInfor.AddMenuTaskInforRow(menu);

            PluginsInfor.GuidePageTaskInforRow guide = plugins.GuidePageTaskInfor.NewGuidePageTaskInforRow();
            guide.Description = "Disc tools";
            guide.DisplayName = "Tools";
            guide.HelpFile = null;
            guide.HelpTopic = null;
            guide.Key = "GuidePageTask";
            guide.PluginKey = PluginKey;
            plugins.GuidePageTaskInfor.AddGuidePageTaskInforRow(guide);

            PluginsInfor.LauncherTaskInforRow launcher = plugins.LauncherTaskInfor.NewLauncherTaskInforRow();
            launcher.CommandLineArguments = null;
            launcher.Key = "LauncherTask";
            launcher.LaunchPath = "Labeler.exe";
            launcher.PluginKey = PluginKey;
            plugins.LauncherTaskInfor.AddLauncherTaskInforRow(launcher);

            PluginsInfor.FileAssociationRow association = plugins.FileAssociation.NewFileAssociationRow();
            association.Extension = ".iso";
            association.PluginKey = PluginKey;
            association.Priority = 3;
            association.TaskKey = "ContentTask";
            plugins.FileAssociation.AddFileAssociationRow(association);

            PluginsInfor.ServiceInforRow service = plugins.ServiceInfor.NewServiceInforRow();
            service.ClassAssemblyLocation = "RcBurnSupport.dll";
            service.ClassName = "Valletra.RCPlugin.RcBurnSupport.EngineService";
            service.IsStarted = false;
            service.Key = "RCEngine";
            service.PluginKey = PluginKey;
            service.StartupKind = (short)StartupKind.AfterStartup;
            plugins.ServiceInfor.AddServiceInforRow(service);

            IconsInfor.TaskIconsInforRow icon = icons.TaskIconsInfor.NewTaskIconsInforRow();
            icon.Icon = Png;
            icon.IconName = "pack://application:,,,/ValletraRCPluginRcTools;component/Images/Erase.png";
            icon.PluginKey = PluginKey;
            icon.TaskKey = "EmbeddedTask";
            icons.TaskIconsInfor.AddTaskIconsInforRow(icon);

            IconsInfor.GuidePageTaskIconsInforRow guideIcon = icons.GuidePageTaskIconsInfor.NewGuidePageTaskIconsInforRow();
            guideIcon.Icon = Png;
            guideIcon.IconName = null;
            guideIcon.PluginKey = PluginKey;
            guideIcon.TaskKey = "GuidePageTask";
            icons.GuidePageTaskIconsInfor.AddGuidePageTaskIconsInforRow(guideIcon);

            plugins.WriteXml(info.PluginsInforFileFullName, XmlWriteMode.WriteSchema);
            icons.WriteXml(info.IconsInforFileFullName, XmlWriteMode.WriteSchema);
            new PluginInformation().WriteInfoFilesSuccessTag();
        }

        [Fact]
        public void CacheWrittenBySaveReadsBackOnNextLaunch()
        {
            WriteCache();

            PluginInformation info = new PluginInformation();
            Assert.True(info.IsSuccessWriteInfoFile());
            Assert.Equal(new[] { "ValletraRCPluginRcTools" }, info.GetPluginNames());
            Assert.Equal("5.0.1.2", info.GetPluginVersion("ValletraRCPluginRcTools"));

            PluginsInfor.PlugInInforRow plugin = Assert.Single(info.GetPluginsInfor().Rows.Cast<PluginsInfor.PlugInInforRow>());
            Assert.Same(plugin, info.GetPluginInfor(PluginKey));
            Assert.Equal("", plugin.Build);
            Assert.Equal("(c) Valletra", plugin.CopyRight);
            Assert.False(plugin.HasReadOnlySettings);

            // Read back the way PluginMgr.AddPluginFromInforFile reads them: by type, then the type's own row.
            PluginsInfor.TaskInforRow[] tasks = info.GetTasksInfor(PluginKey);
            Assert.Equal(Enum.GetNames<TaskTypeEnum>(), tasks.Select(task => ((TaskTypeEnum)task.TaskType).ToString()));
            foreach (PluginsInfor.TaskInforRow task in tasks)
            {
                Assert.Equal(0x100, task.FrequentTasksPriority);
                Assert.Equal((short)0, task.State);
                Assert.Equal("", task.SubCategoryKey + task.Description + task.MenuDisplayName + task.TrialFeatureName);
            }
            Assert.True(info.GetTaskInfor("LauncherTask").IsLauncher);

            PluginsInfor.ContentTaskInforRow content = info.GetContentTaskInfor(PluginKey, "ContentTask");
            Assert.Equal("Valletra.RCPlugin.RcTools.ContentTask", content.ClassName);
            Assert.Equal("", content.ContentUri);
            Assert.True(content.ProjectSaveEnabled);
            Assert.Null(info.GetContentTaskInfor(PluginKey, "MenuTask"));

            PluginsInfor.EmbeddedTaskInforRow embedded = info.GetEmbeddedTaskInfor(PluginKey, "EmbeddedTask");
            Assert.Equal((short)CreateKind.Multiple, embedded.CreateKind);
            Assert.Equal("", embedded.BusyText + embedded.LongName);
            Assert.Equal("", info.GetOptionTaskInfo(PluginKey, "OptionTask").TaskKeys);
            Assert.Equal((short)MenuTask.DisplayOption.DisplayOnUI, info.GetMenuTaskInfor(PluginKey, "MenuTask").DisplayOptions);
            PluginsInfor.GuidePageTaskInforRow guide = info.GetGuidePageTaskInfor(PluginKey, "GuidePageTask");
            Assert.Equal("Tools", guide.DisplayName);
            Assert.Equal("", guide.HelpFile + guide.HelpTopic);
            PluginsInfor.LauncherTaskInforRow launcher = info.GetLauncherTaskInfor(PluginKey, "LauncherTask");
            Assert.Equal("Labeler.exe", launcher.LaunchPath);
            Assert.Equal("", launcher.CommandLineArguments);

            PluginsInfor.FileAssociationRow association = Assert.Single(info.GetFileAssociationsInfor(PluginKey, "ContentTask"));
            Assert.Equal(".iso", association.Extension);
            Assert.Equal(3, association.Priority);

            PluginsInfor.ServiceInforRow service = Assert.Single(info.GetServicesInfor(PluginKey));
            Assert.Same(service, info.GetServicesInfoByKey("RCEngine"));
            Assert.Equal((short)StartupKind.AfterStartup, service.StartupKind);

            Assert.Equal(Png, info.GetTaskInconInfor(PluginKey, "EmbeddedTask").Icon);
            Assert.Null(info.GetTaskInconInfor(PluginKey, "GuidePageTask"));
            Assert.Equal("", info.GetGuidePageTaskInconInfor(PluginKey, "GuidePageTask").IconName);
        }

        [Fact]
        public void SuccessTagFailsWhenCacheIsMissingOrRewrittenAfterTagging()
        {
            PluginInformation info = new PluginInformation();
            Assert.False(info.IsSuccessWriteInfoFile());

            WriteCache();
            Assert.True(info.IsSuccessWriteInfoFile());

            // A later write that never reaches WriteInfoFilesSuccessTag (e.g. interrupted) leaves the tag stale.
            File.WriteAllText(info.IconsInforFileFullName, "<IconsInfor />");
            Assert.False(new PluginInformation().IsSuccessWriteInfoFile());

            File.Delete(info.IconsInforFileFullName);
            Assert.False(new PluginInformation().IsSuccessWriteInfoFile());
        }

        [Fact]
        public void FrequentTasksListReadsOnlyTheGivenValues()
        {
            Directory.CreateDirectory(PluginInformation.RCFolderPathInAppData);
            File.WriteAllText(Path.Combine(PluginInformation.RCFolderPathInAppData, "DefaultFrequentTasks.xml"),
                "<FrequentTasks>" +
                "<Task Key=\"" + TaskKey + "\" FrequentTasksPriority=\"0xFFFFFFFF\" RunCount=\"7\"/>" +
                "<Task Key=\"BADF3284-E91C-4557-B751-94723EDE959B\" CategoryFeaturedTasksPriority=\"12\"/>" +
                "</FrequentTasks>");

            FrequentTasksList list = new FrequentTasksList("DefaultFrequentTasks.xml");

            Assert.Equal(2, list.FrequentTasks.Count);
            FrequentTask first = list.FrequentTasks[0];
            Assert.Equal(TaskKey, first.Key);
            Assert.True(first.FrequentTasksPrioritySet);
            Assert.Equal(0xFFFFFFFFu, first.FrequentTasksPriority);
            Assert.False(first.CategoryFeaturedTasksPrioritySet);
            Assert.True(first.RunCountSet);
            Assert.Equal(7, first.RunCount);
            FrequentTask second = list.FrequentTasks[1];
            Assert.False(second.FrequentTasksPrioritySet);
            Assert.True(second.CategoryFeaturedTasksPrioritySet);
            Assert.Equal(12, second.CategoryFeaturedTasksPriority);
            Assert.False(second.RunCountSet);

            Assert.Empty(new FrequentTasksList("NoSuchFrequentTasks.xml").FrequentTasks);
        }

        [Fact]
        public void FileAssociationOfHigherPriorityWinsTheExtension()
        {
            FileAssociations associations = new FileAssociations();
            Assert.True(associations.Add(new FileAssociation("iso", "burn", 1)));
            Assert.False(associations.Add(new FileAssociation(".ISO", "copy", 1)));
            Assert.Equal("burn", associations.GetItem(".iso").TaskKey);

            Assert.True(associations.Add(new FileAssociation(".iso", "copy", 2)));
            Assert.Equal("copy", associations.GetItem(".iso").TaskKey);
            Assert.Single(associations);
            Assert.Null(associations.GetItem(".gi"));
        }
    }
}
