/*
 * Builds an in-memory data set with one table of three string columns, whose rows are read and
 * written through typed accessors. The constructor creates and registers that table. The table's
 * two overrides make NewRow hand out SettingsRow objects, and AddSettingsRow fills these and
 * appends them.
 */
using System;
using System.Data;

namespace Valvabex.Generics.ApplicationSettings.Containers
{
    /// <summary>
    /// Typed data set of the settings file: one Settings table keyed by Name and Identifier.
    /// </summary>
    public class AppDataSettingsDataset : DataSet
    {
        public AppDataSettingsDataset()
        {
            DataSetName = "AppDataSettingsDataset";
            Settings = new SettingsDataTable();
            Tables.Add(Settings);
        }

        public SettingsDataTable Settings { get; private set; }

        public class SettingsDataTable : DataTable
        {
            public SettingsDataTable() : base("Settings")
            {
                var Name = Columns.Add("Name", typeof(string));
                var Identifier = Columns.Add("Identifier", typeof(string));
                Columns.Add("Value", typeof(string));
                // With this composite key, a Name may repeat under different Identifiers. Adding a
                // second row with the same Name and Identifier pair makes Rows.Add throw a
                // ConstraintException.
                PrimaryKey = new[] { Name, Identifier };
            }

            public SettingsRow AddSettingsRow(string Name, string Identifier, string Value)
            {
                // The cast holds only because NewRowFromBuilder below builds SettingsRow
                // instances.
                var Row = (SettingsRow)NewRow();
                // The values must stay in column order: Name, Identifier, Value.
                Row.ItemArray = new object[] { Name, Identifier, Value };
                Rows.Add(Row);
                return Row;
            }

            protected override Type GetRowType() { return typeof(SettingsRow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder Builder) { return new SettingsRow(Builder); }
        }

        public class SettingsRow : DataRow
        {
            internal SettingsRow(DataRowBuilder Builder) : base(Builder) { }

            /// <summary>
            /// 'as string' turns a DBNull cell into null instead of throwing.
            /// </summary>
            public string Name { get { return this["Name"] as string; } set { this["Name"] = value; } }

            public string Identifier { get { return this["Identifier"] as string; } set { this["Identifier"] = value; } }

            public string Value { get { return this["Value"] as string; } set { this["Value"] = value; } }
        }
    }
}
