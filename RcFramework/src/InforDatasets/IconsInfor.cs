/*
 * Holds the cached task icons in two typed tables with the same columns, one for ordinary tasks
 * and one for guide page tasks. Each table builds its columns from the shared spec and overrides
 * NewRowFromBuilder, so NewRow returns the matching typed row. All row properties come from the
 * common IconRow base. A row is found by its PluginKey and TaskKey strings. No key or constraint
 * is declared, so duplicate pairs are not rejected.
 */
using System;
using System.Data;

namespace Valletra.PluginFramework.InforDatasets
{
    /// <summary>
    /// Typed DataSet of the task icons (PNG bytes) in the plugin information cache.
    /// </summary>
    public class IconsInfor : DataSet
    {
        /// <summary>
        /// InforDataTable parses this spec: "Icon:Byte[]" becomes Type.GetType("System.Byte[]"), a
        /// byte array column, and the three names without a type become string columns.
        /// </summary>
        private const String IconColumns = "Icon:Byte[],IconName,PluginKey,TaskKey";

        public IconsInfor()
        {
            DataSetName = "IconsInfor";
            Tables.Add(new TaskIconsInforDataTable());
            Tables.Add(new GuidePageTaskIconsInforDataTable());
        }

        /// <summary>
        /// Looks the table up by name, so this string must equal the name passed to the table's
        /// base constructor; on a mismatch the cast gets null and the property returns null.
        /// </summary>
        public TaskIconsInforDataTable TaskIconsInfor { get { return (TaskIconsInforDataTable)Tables["TaskIconsInfor"]; } }
        public GuidePageTaskIconsInforDataTable GuidePageTaskIconsInfor { get { return (GuidePageTaskIconsInforDataTable)Tables["GuidePageTaskIconsInfor"]; } }

        public class TaskIconsInforDataTable : InforDataTable
        {
            public TaskIconsInforDataTable() : base("TaskIconsInfor", IconColumns) { }
            public TaskIconsInforRow NewTaskIconsInforRow() { return (TaskIconsInforRow)NewRow(); }
            public void AddTaskIconsInforRow(TaskIconsInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TaskIconsInforRow(builder); }
        }

        public class GuidePageTaskIconsInforDataTable : InforDataTable
        {
            public GuidePageTaskIconsInforDataTable() : base("GuidePageTaskIconsInfor", IconColumns) { }
            public GuidePageTaskIconsInforRow NewGuidePageTaskIconsInforRow() { return (GuidePageTaskIconsInforRow)NewRow(); }
            public void AddGuidePageTaskIconsInforRow(GuidePageTaskIconsInforRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new GuidePageTaskIconsInforRow(builder); }
        }

        public class IconRow : InforDataRow
        {
            internal IconRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Unlike the string properties, this casts the value directly, so reading an icon that
            /// was never set (DBNull) throws InvalidCastException.
            /// </summary>
            public byte[] Icon { get { return (byte[])this["Icon"]; } set { this["Icon"] = value; } }
            public String IconName { get { return GetString("IconName"); } set { this["IconName"] = value; } }
            public String PluginKey { get { return GetString("PluginKey"); } set { this["PluginKey"] = value; } }
            public String TaskKey { get { return GetString("TaskKey"); } set { this["TaskKey"] = value; } }
        }

        public class TaskIconsInforRow : IconRow
        {
            internal TaskIconsInforRow(DataRowBuilder builder) : base(builder) { }
        }

        public class GuidePageTaskIconsInforRow : IconRow
        {
            internal GuidePageTaskIconsInforRow(DataRowBuilder builder) : base(builder) { }
        }
    }
}
