using System;
using System.Data;

namespace Valletra.PluginFramework.InforDatasets
{
    /// <summary>
    /// Base of the typed tables of PluginsInfor and IconsInfor. Columns are given as "Name" (a string column)
    /// or "Name:Type" (System.Type), separated by commas.
    /// </summary>
    public abstract class InforDataTable : DataTable
    {
        protected InforDataTable(String tableName, String columns)
            : base(tableName)
        {
            foreach (String column in columns.Split(','))
            {
                String[] parts = column.Split(':');
                Columns.Add(parts[0], parts.Length == 1 ? typeof(String) : Type.GetType("System." + parts[1]));
            }
        }
    }

    /// <summary>
    /// Base of the typed rows: a null string column reads back as an empty string, as the readers compare with
    /// String.Empty or test IsNullOrEmpty.
    /// </summary>
    public abstract class InforDataRow : DataRow
    {
        protected InforDataRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        protected String GetString(String column)
        {
            return IsNull(column) ? String.Empty : (String)this[column];
        }
    }
}
