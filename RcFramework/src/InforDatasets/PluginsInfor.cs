/*
 * Defines the cached plugin schema as eleven typed tables, each built from a column spec string
 * that InforDataTable parses. Each table overrides NewRowFromBuilder, so NewRow, and with it the
 * NewXxxRow helpers, return the matching typed row. String columns read through GetString and come
 * back empty instead of null, while Boolean, Int16 and Int32 columns are unboxed directly. Tables
 * refer to each other only through the PluginKey, Key and TaskKey values. No DataRelation, primary
 * key or unique constraint is declared, so keeping rows consistent across tables and free of
 * duplicates is up to the code that fills them.
 */
using System;
using System.Data;

namespace Valletra.PluginFramework.InforDatasets
{
    /// <summary>
    /// Typed DataSet of the plugin information cache: the plugins, their tasks (one TaskInfor row each, plus a row
    /// of the table of the task's type), services, file associations and custom categories.
    /// </summary>
    public class PluginsInfor : DataSet
    {
        /// <summary>
        /// Table order here only sets the order in Tables. The accessors below look tables up by
        /// name, and the DataSet and table names become the element names when the set is written
        /// or read as XML.
        /// </summary>
        public PluginsInfor()
        {
            DataSetName = "PluginsInfor";
            Tables.Add(new PlugInInforDataTable());
            Tables.Add(new TaskInforDataTable());
            Tables.Add(new ContentTaskInforDataTable());
            Tables.Add(new EmbeddedTaskInforDataTable());
            Tables.Add(new OptionTaskInforDataTable());
            Tables.Add(new MenuTaskInforDataTable());
            Tables.Add(new GuidePageTaskInforDataTable());
            Tables.Add(new LauncherTaskInforDataTable());
            Tables.Add(new ServiceInforDataTable());
            Tables.Add(new FileAssociationDataTable());
            Tables.Add(new CustomcategoriesInforDataTable());
        }

        /// <summary>
        /// Each accessor uses the same string passed to that table's base constructor. If you
        /// rename one without the other, the accessor returns null, because casting a missing
        /// (null) table succeeds.
        /// </summary>
        public PlugInInforDataTable PlugInInfor { get { return (PlugInInforDataTable)Tables["PlugInInfor"]; } }
        public TaskInforDataTable TaskInfor { get { return (TaskInforDataTable)Tables["TaskInfor"]; } }
        public ContentTaskInforDataTable ContentTaskInfor { get { return (ContentTaskInforDataTable)Tables["ContentTaskInfor"]; } }
        public EmbeddedTaskInforDataTable EmbeddedTaskInfor { get { return (EmbeddedTaskInforDataTable)Tables["EmbeddedTaskInfor"]; } }
        public OptionTaskInforDataTable OptionTaskInfor { get { return (OptionTaskInforDataTable)Tables["OptionTaskInfor"]; } }
        public MenuTaskInforDataTable MenuTaskInfor { get { return (MenuTaskInforDataTable)Tables["MenuTaskInfor"]; } }
        public GuidePageTaskInforDataTable GuidePageTaskInfor { get { return (GuidePageTaskInforDataTable)Tables["GuidePageTaskInfor"]; } }
        public LauncherTaskInforDataTable LauncherTaskInfor { get { return (LauncherTaskInforDataTable)Tables["LauncherTaskInfor"]; } }
        public ServiceInforDataTable ServiceInfor { get { return (ServiceInforDataTable)Tables["ServiceInfor"]; } }
        public FileAssociationDataTable FileAssociation { get { return (FileAssociationDataTable)Tables["FileAssociation"]; } }
        public CustomcategoriesInforDataTable CustomcategoriesInfor { get { return (CustomcategoriesInforDataTable)Tables["CustomcategoriesInfor"]; } }

        #region Tables
        public class PlugInInforDataTable : InforDataTable
        {
            /// <summary>
            /// Parsed one column at a time: "HasReadOnlySettings:Boolean" splits into two parts and
            /// gets Type.GetType("System.Boolean"), while "Build" has one part and becomes a string
            /// column.
            /// </summary>
            public PlugInInforDataTable() : base("PlugInInfor", "Build,CopyRight,DisplayName,HasReadOnlySettings:Boolean,Key,Name,Version") { }
            /// <summary>
            /// The cast holds because NewRow builds its row through the NewRowFromBuilder override
            /// below. The row stays detached until AddPlugInInforRow adds it.
            /// </summary>
            public PlugInInforRow NewPlugInInforRow() { return (PlugInInforRow)NewRow(); }
            /// <summary>
            /// With no unique constraint, a second row with the same Key is accepted. The
            /// FirstOrDefault lookups in PluginInformation then return whichever row was added
            /// first.
            /// </summary>
            public void AddPlugInInforRow(PlugInInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PlugInInforRow(builder); }
        }

        public class TaskInforDataTable : InforDataTable
        {
            /// <summary>
            /// Must contain Key and PluginKey, which TaskInforRow reads through KeyedRow. The
            /// numeric columns are typed to match the row's casts: State is Int16, while the three
            /// priorities and TaskType are Int32.
            /// </summary>
            public TaskInforDataTable() : base("TaskInfor", "CategoryKey,CategoryFeaturedTasksPriority:Int32,Description,DisplayName,FrequentTasksPriority:Int32,IsLauncher:Boolean,Key,MenuDisplayName,NeedsAttention:Boolean,PluginKey,PluginName,Priority:Int32,ShowInFrequentTasksList:Boolean,ShowInMenus:Boolean,State:Int16,SubCategoryKey,TaskType:Int32,TrialFeatureName") { }
            public TaskInforRow NewTaskInforRow() { return (TaskInforRow)NewRow(); }
            public void AddTaskInforRow(TaskInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TaskInforRow(builder); }
        }

        public class ContentTaskInforDataTable : InforDataTable
        {
            /// <summary>
            /// ProjectSaveEnabled is the only non-string column. Key and PluginKey are present
            /// because ContentTaskInforRow is a KeyedRow, which PluginInformation finds by both
            /// keys.
            /// </summary>
            public ContentTaskInforDataTable() : base("ContentTaskInfor", "ClassAssemblyLocation,ClassName,ContentUri,Key,PluginKey,ProjectSaveEnabled:Boolean") { }
            public ContentTaskInforRow NewContentTaskInforRow() { return (ContentTaskInforRow)NewRow(); }
            public void AddContentTaskInforRow(ContentTaskInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ContentTaskInforRow(builder); }
        }

        public class EmbeddedTaskInforDataTable : InforDataTable
        {
            /// <summary>
            /// CreateKind is Int16 and AddToActiveList is Boolean, matching the unboxing casts in
            /// EmbeddedTaskInforRow; every other column is a string.
            /// </summary>
            public EmbeddedTaskInforDataTable() : base("EmbeddedTaskInfor", "AddToActiveList:Boolean,BusyText,CreateKind:Int16,Key,LongName,PluginKey") { }
            public EmbeddedTaskInforRow NewEmbeddedTaskInforRow() { return (EmbeddedTaskInforRow)NewRow(); }
            public void AddEmbeddedTaskInforRow(EmbeddedTaskInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EmbeddedTaskInforRow(builder); }
        }

        public class OptionTaskInforDataTable : InforDataTable
        {
            /// <summary>
            /// Has only string columns, so every OptionTaskInforRow property reads through
            /// GetString and none throws on a missing value.
            /// </summary>
            public OptionTaskInforDataTable() : base("OptionTaskInfor", "Key,PluginKey,TaskKeys") { }
            public OptionTaskInforRow NewOptionTaskInforRow() { return (OptionTaskInforRow)NewRow(); }
            public void AddOptionTaskInforRow(OptionTaskInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new OptionTaskInforRow(builder); }
        }

        public class MenuTaskInforDataTable : InforDataTable
        {
            /// <summary>
            /// DisplayOptions is this table's one typed column, declared Int16 to match the Int16
            /// cast in MenuTaskInforRow.
            /// </summary>
            public MenuTaskInforDataTable() : base("MenuTaskInfor", "DisplayOptions:Int16,Key,PluginKey") { }
            public MenuTaskInforRow NewMenuTaskInforRow() { return (MenuTaskInforRow)NewRow(); }
            public void AddMenuTaskInforRow(MenuTaskInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new MenuTaskInforRow(builder); }
        }

        public class GuidePageTaskInforDataTable : InforDataTable
        {
            /// <summary>
            /// All six columns are strings, so an unset help file or topic reads back as an empty
            /// string rather than null.
            /// </summary>
            public GuidePageTaskInforDataTable() : base("GuidePageTaskInfor", "Description,DisplayName,HelpFile,HelpTopic,Key,PluginKey") { }
            public GuidePageTaskInforRow NewGuidePageTaskInforRow() { return (GuidePageTaskInforRow)NewRow(); }
            public void AddGuidePageTaskInforRow(GuidePageTaskInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new GuidePageTaskInforRow(builder); }
        }

        public class LauncherTaskInforDataTable : InforDataTable
        {
            /// <summary>
            /// All four columns are strings; an unset CommandLineArguments or LaunchPath reads back
            /// as String.Empty rather than null.
            /// </summary>
            public LauncherTaskInforDataTable() : base("LauncherTaskInfor", "CommandLineArguments,Key,LaunchPath,PluginKey") { }
            public LauncherTaskInforRow NewLauncherTaskInforRow() { return (LauncherTaskInforRow)NewRow(); }
            public void AddLauncherTaskInforRow(LauncherTaskInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new LauncherTaskInforRow(builder); }
        }

        public class ServiceInforDataTable : InforDataTable
        {
            /// <summary>
            /// Shares ClassAssemblyLocation and ClassName with ContentTaskInfor. StartupKind is
            /// stored as Int16 and IsStarted as Boolean, and both are read by direct casts.
            /// </summary>
            public ServiceInforDataTable() : base("ServiceInfor", "ClassAssemblyLocation,ClassName,IsStarted:Boolean,Key,PluginKey,StartupKind:Int16") { }
            public ServiceInforRow NewServiceInforRow() { return (ServiceInforRow)NewRow(); }
            public void AddServiceInforRow(ServiceInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ServiceInforRow(builder); }
        }

        public class FileAssociationDataTable : InforDataTable
        {
            /// <summary>
            /// Has TaskKey instead of Key, so FileAssociationRow derives from InforDataRow rather
            /// than KeyedRow and cannot be passed to PluginInformation.Find. One task may own
            /// several rows here.
            /// </summary>
            public FileAssociationDataTable() : base("FileAssociation", "Extension,PluginKey,Priority:Int32,TaskKey") { }
            public FileAssociationRow NewFileAssociationRow() { return (FileAssociationRow)NewRow(); }
            public void AddFileAssociationRow(FileAssociationRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FileAssociationRow(builder); }
        }

        public class CustomcategoriesInforDataTable : InforDataTable
        {
            /// <summary>
            /// Has only two string columns and no Key column, so its row also derives straight from
            /// InforDataRow.
            /// </summary>
            public CustomcategoriesInforDataTable() : base("CustomcategoriesInfor", "CategoryKey,PluginKey") { }
            public CustomcategoriesInforRow NewCustomcategoriesInforRow() { return (CustomcategoriesInforRow)NewRow(); }
            public void AddCustomcategoriesInforRow(CustomcategoriesInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CustomcategoriesInforRow(builder); }
        }
        #endregion

        #region Rows
        /// <summary>
        /// Exposes each PlugInInfor column as a property. PluginInformation matches plugins on Name
        /// in GetPluginVersion and on Key in GetPluginInfor.
        /// </summary>
        public class PlugInInforRow : InforDataRow
        {
            internal PlugInInforRow(DataRowBuilder builder) : base(builder) { }
            public String Build { get { return GetString("Build"); } set { this["Build"] = value; } }
            public String CopyRight { get { return GetString("CopyRight"); } set { this["CopyRight"] = value; } }
            public String DisplayName { get { return GetString("DisplayName"); } set { this["DisplayName"] = value; } }
            /// <summary>
            /// Unboxed directly, unlike the strings: if HasReadOnlySettings was never set, the row
            /// holds DBNull and this getter throws InvalidCastException.
            /// </summary>
            public Boolean HasReadOnlySettings { get { return (Boolean)this["HasReadOnlySettings"]; } set { this["HasReadOnlySettings"] = value; } }
            public String Key { get { return GetString("Key"); } set { this["Key"] = value; } }
            public String Name { get { return GetString("Name"); } set { this["Name"] = value; } }
            public String Version { get { return GetString("Version"); } set { this["Version"] = value; } }
        }

        /// <summary>
        /// A row of a task or service, found by its plugin key and its own key.
        /// </summary>
        public class KeyedRow : InforDataRow
        {
            /// <summary>
            /// Every table whose rows derive from this class must declare both a Key and a
            /// PluginKey column, or these getters throw when the column is looked up.
            /// </summary>
            internal KeyedRow(DataRowBuilder builder) : base(builder) { }
            public String Key { get { return GetString("Key"); } set { this["Key"] = value; } }
            public String PluginKey { get { return GetString("PluginKey"); } set { this["PluginKey"] = value; } }
        }

        /// <summary>
        /// GetTaskInfor matches this row on Key alone and GetTasksInfor on PluginKey alone; only
        /// the typed task tables need both keys.
        /// </summary>
        public class TaskInforRow : KeyedRow
        {
            internal TaskInforRow(DataRowBuilder builder) : base(builder) { }
            public String CategoryKey { get { return GetString("CategoryKey"); } set { this["CategoryKey"] = value; } }
            /// <summary>
            /// The Int32 column holds a boxed int, so the (int) unboxing works. A DBNull value
            /// throws InvalidCastException instead of returning zero.
            /// </summary>
            public int CategoryFeaturedTasksPriority { get { return (int)this["CategoryFeaturedTasksPriority"]; } set { this["CategoryFeaturedTasksPriority"] = value; } }
            public String Description { get { return GetString("Description"); } set { this["Description"] = value; } }
            public String DisplayName { get { return GetString("DisplayName"); } set { this["DisplayName"] = value; } }
            public int FrequentTasksPriority { get { return (int)this["FrequentTasksPriority"]; } set { this["FrequentTasksPriority"] = value; } }
            public Boolean IsLauncher { get { return (Boolean)this["IsLauncher"]; } set { this["IsLauncher"] = value; } }
            public String MenuDisplayName { get { return GetString("MenuDisplayName"); } set { this["MenuDisplayName"] = value; } }
            public Boolean NeedsAttention { get { return (Boolean)this["NeedsAttention"]; } set { this["NeedsAttention"] = value; } }
            public String PluginName { get { return GetString("PluginName"); } set { this["PluginName"] = value; } }
            public int Priority { get { return (int)this["Priority"]; } set { this["Priority"] = value; } }
            public Boolean ShowInFrequentTasksList { get { return (Boolean)this["ShowInFrequentTasksList"]; } set { this["ShowInFrequentTasksList"] = value; } }
            public Boolean ShowInMenus { get { return (Boolean)this["ShowInMenus"]; } set { this["ShowInMenus"] = value; } }
            /// <summary>
            /// Unboxing needs the stored value to be exactly Int16, which the State:Int16 column
            /// spec ensures. Changing that spec to Int32 would make this cast throw.
            /// </summary>
            public Int16 State { get { return (Int16)this["State"]; } set { this["State"] = value; } }
            public String SubCategoryKey { get { return GetString("SubCategoryKey"); } set { this["SubCategoryKey"] = value; } }
            /// <summary>
            /// Stored as a plain Int32, not as an enum type; the row does no range check.
            /// </summary>
            public int TaskType { get { return (int)this["TaskType"]; } set { this["TaskType"] = value; } }
            public String TrialFeatureName { get { return GetString("TrialFeatureName"); } set { this["TrialFeatureName"] = value; } }
        }

        public class ContentTaskInforRow : KeyedRow
        {
            internal ContentTaskInforRow(DataRowBuilder builder) : base(builder) { }
            public String ClassAssemblyLocation { get { return GetString("ClassAssemblyLocation"); } set { this["ClassAssemblyLocation"] = value; } }
            public String ClassName { get { return GetString("ClassName"); } set { this["ClassName"] = value; } }
            public String ContentUri { get { return GetString("ContentUri"); } set { this["ContentUri"] = value; } }
            /// <summary>
            /// This Boolean column is unboxed directly, so it must be set before it is read.
            /// </summary>
            public Boolean ProjectSaveEnabled { get { return (Boolean)this["ProjectSaveEnabled"]; } set { this["ProjectSaveEnabled"] = value; } }
        }

        public class EmbeddedTaskInforRow : KeyedRow
        {
            internal EmbeddedTaskInforRow(DataRowBuilder builder) : base(builder) { }
            public Boolean AddToActiveList { get { return (Boolean)this["AddToActiveList"]; } set { this["AddToActiveList"] = value; } }
            public String BusyText { get { return GetString("BusyText"); } set { this["BusyText"] = value; } }
            /// <summary>
            /// Same Int16 rule as State: the column spec and this cast must stay in step.
            /// </summary>
            public Int16 CreateKind { get { return (Int16)this["CreateKind"]; } set { this["CreateKind"] = value; } }
            public String LongName { get { return GetString("LongName"); } set { this["LongName"] = value; } }
        }

        public class OptionTaskInforRow : KeyedRow
        {
            internal OptionTaskInforRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Kept as one string column; the row returns it as stored, without splitting it into
            /// keys.
            /// </summary>
            public String TaskKeys { get { return GetString("TaskKeys"); } set { this["TaskKeys"] = value; } }
        }

        public class MenuTaskInforRow : KeyedRow
        {
            internal MenuTaskInforRow(DataRowBuilder builder) : base(builder) { }
            public Int16 DisplayOptions { get { return (Int16)this["DisplayOptions"]; } set { this["DisplayOptions"] = value; } }
        }

        public class GuidePageTaskInforRow : KeyedRow
        {
            internal GuidePageTaskInforRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// These are separate from the TaskInfor columns of the same names; the two tables are
            /// filled and read independently.
            /// </summary>
            public String Description { get { return GetString("Description"); } set { this["Description"] = value; } }
            public String DisplayName { get { return GetString("DisplayName"); } set { this["DisplayName"] = value; } }
            public String HelpFile { get { return GetString("HelpFile"); } set { this["HelpFile"] = value; } }
            public String HelpTopic { get { return GetString("HelpTopic"); } set { this["HelpTopic"] = value; } }
        }

        public class LauncherTaskInforRow : KeyedRow
        {
            internal LauncherTaskInforRow(DataRowBuilder builder) : base(builder) { }
            public String CommandLineArguments { get { return GetString("CommandLineArguments"); } set { this["CommandLineArguments"] = value; } }
            /// <summary>
            /// Returned exactly as stored; the row does not resolve the path against any folder.
            /// </summary>
            public String LaunchPath { get { return GetString("LaunchPath"); } set { this["LaunchPath"] = value; } }
        }

        public class ServiceInforRow : KeyedRow
        {
            internal ServiceInforRow(DataRowBuilder builder) : base(builder) { }
            public String ClassAssemblyLocation { get { return GetString("ClassAssemblyLocation"); } set { this["ClassAssemblyLocation"] = value; } }
            public String ClassName { get { return GetString("ClassName"); } set { this["ClassName"] = value; } }
            public Boolean IsStarted { get { return (Boolean)this["IsStarted"]; } set { this["IsStarted"] = value; } }
            /// <summary>
            /// Returns the raw Int16; the row does not convert it to the StartupKind enum.
            /// </summary>
            public Int16 StartupKind { get { return (Int16)this["StartupKind"]; } set { this["StartupKind"] = value; } }
        }

        public class FileAssociationRow : InforDataRow
        {
            internal FileAssociationRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Returned exactly as stored, with no case or format normalization.
            /// </summary>
            public String Extension { get { return GetString("Extension"); } set { this["Extension"] = value; } }
            public String PluginKey { get { return GetString("PluginKey"); } set { this["PluginKey"] = value; } }
            /// <summary>
            /// Unboxed like the other Int32 columns, so an unset Priority throws
            /// InvalidCastException on read.
            /// </summary>
            public int Priority { get { return (int)this["Priority"]; } set { this["Priority"] = value; } }
            public String TaskKey { get { return GetString("TaskKey"); } set { this["TaskKey"] = value; } }
        }

        public class CustomcategoriesInforRow : InforDataRow
        {
            internal CustomcategoriesInforRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Both values go through GetString, so a row missing either one reads back an empty
            /// key rather than null.
            /// </summary>
            public String CategoryKey { get { return GetString("CategoryKey"); } set { this["CategoryKey"] = value; } }
            public String PluginKey { get { return GetString("PluginKey"); } set { this["PluginKey"] = value; } }
        }
        #endregion
    }
}
