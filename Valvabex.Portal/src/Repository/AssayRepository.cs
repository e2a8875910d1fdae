/*
 * Reads and writes assays and their target names in the Assay and Target tables, and on save also
 * the concentration data sets and samples attached to an assay. Every public method runs its SQL
 * through the base class. Writes go through ExecuteTransaction, so the statements of one call
 * commit or fail together, and reads go through ExecuteQuery on a fresh connection. The private
 * static helpers take an open connection or transaction context so several of them can share one
 * transaction, as Save does with the insert helpers of the data set and sample repositories.
 */
using Dapper;
using Valvabex.Portal.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Valvabex.Portal.Repository
{
    public class AssayRepository : Repository
    {
        public AssayRepository(DatabaseContext context) : base(context) { }

        public void Add(Assay assay)
        {
            Validations.NotNull(assay, "Assay cannot be null");
            // The assay row and one Target row per target name are written in the same
            // transaction, so a failure on any target leaves no assay behind.
            ExecuteTransaction(context => { SqlInsertAssay(assay, context); });
        }

        public void Update(Assay assay)
        {
            ExecuteTransaction(context => {
                // Only the three scalar columns change and targets are not touched; an unknown
                // AssayID updates zero rows without an error.
                context.Connection.Execute("UPDATE Assay SET Name = @Name, Analyte = @Analyte, Units = @Units WHERE AssayID = @ID", new { Name = assay.Name, Analyte = assay.Analyte, Units = assay.Units,  ID = assay.ID}, transaction: context.Transaction);
            });
        }

        /// <summary>
        /// Stores a new assay with its targets, or the Name, Analyte and Units of a stored one, and
        /// then the data sets created on it since it was read, with their samples.
        /// </summary>
        public void Save(Assay assay)
        {
            Validations.NotNull(assay, "Assay cannot be null");
            ExecuteTransaction(context =>
            {
                // Counting rows by ID inside the transaction decides between insert and update, so
                // a new assay gets its targets while a stored one keeps its existing Target rows.
                var stored = context.Connection.ExecuteScalar<int>("SELECT COUNT(*) FROM dbo.Assay WHERE AssayID = @AssayID", new { AssayID = assay.ID }, context.Transaction);
                if (stored == 0)
                {
                    SqlInsertAssay(assay, context);
                }
                else
                {
                    context.Connection.Execute("UPDATE dbo.Assay SET Name = @Name, Analyte = @Analyte, Units = @Units WHERE AssayID = @AssayID", new { Name = assay.Name, Analyte = assay.Analyte, Units = assay.Units, AssayID = assay.ID }, context.Transaction);
                }
                // Every data set still in the collection is inserted, followed by its samples, in
                // the same transaction as the assay row.
                foreach (var dataSet in assay.DataSets)
                {
                    ConcentrationDataSetRepository.SqlInsertConcentrationDataSet(dataSet, context);
                    foreach (var sample in dataSet.Samples)
                    {
                        SampleConcentrationRepository.SqlInsert(sample, context);
                    }
                }
            });
            // Runs only after the transaction has committed; if anything fails, the exception
            // skips this line and the data sets stay in the collection for a later Save.
            assay.DataSets.Clear();
        }

        public void Remove(Guid assayID)
        {
            ExecuteTransaction(context => { SqlDeleteAssay(assayID, context); });
        }

        public Assay GetAssayByID(Guid id)
        {
            Assay assay = null;
            // The query fills the captured local because the connection is closed when the
            // callback returns; with no matching row the result stays null.
            ExecuteQuery(context => { var assays = SqlSelectAssays(context, id); assay = assays.FirstOrDefault();});
            return assay;
        }

        public Assay GetAssayByName(string name)
        {
            // A name with no row leaves FirstOrDefault at Guid.Empty, which becomes a null result;
            // otherwise a second connection loads the full assay and its targets by ID, and if
            // several assays share the name the first row returned is used.
            var id = Guid.Empty;
            ExecuteQuery(connection => {
                var result = connection.Query<Guid>("SELECT AssayID FROM Assay WHERE Name = @Name", new { Name = name });
                id = result.FirstOrDefault();
            });
            if(id == Guid.Empty)
            {
                return null;
            }
            return GetAssayByID(id);
        }

        public DataTable GetAssayByIDAsTable(Guid assayID)
        {
            DataTable dataTable = new DataTable();
            ExecuteQuery(connection => {
                // Loads every column of the assay row into a DataTable, which is empty when the ID
                // is unknown.
                SqlCommand cmd = new SqlCommand("SELECT * FROM Assay WHERE AssayID = @AssayID", connection);
                cmd.Parameters.AddWithValue("@AssayID", assayID);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public IEnumerable<Assay> GetAssays()
        {
            IEnumerable<Assay> assays = null;
            ExecuteQuery(conncetion => { assays = SqlSelectAssays(conncetion); });
            return assays;
        }

        public DataTable GetAssaysAsTable()
        {
            DataTable dataTable = new DataTable();
            ExecuteQuery(connection => {
                SqlCommand cmd = new SqlCommand("SELECT * FROM Assay", connection);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public DataTable GetTargets(Guid assayID)
        {
            DataTable dataTable = new DataTable();
            ExecuteQuery(connection => {
                SqlCommand cmd = new SqlCommand("SELECT * FROM Target WHERE AssayID = @AssayID", connection);
                cmd.Parameters.AddWithValue("@AssayID", assayID);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        private static void SqlInsertAssay(Assay assay, TransactionContext context)
        {
            string insertAssay = $"INSERT INTO dbo.Assay (AssayID, Name, Analyte, Units) VALUES (@AssayID, @Name, @Analyte, @Units)";
            context.Connection.Execute(insertAssay, new { AssayID = assay.ID, Name = assay.Name, Analyte = assay.Analyte, Units = assay.Units }, context.Transaction);
            foreach(var target in assay.Targets)
            {
                insertAssay = $"INSERT INTO dbo.Target (AssayID, Name) VALUES (@AssayID, @Name)";
                context.Connection.Execute(insertAssay, new { AssayID = assay.ID, Name = target }, context.Transaction);
            }
        }

        private static void SqlDeleteAssay(Guid assayID, TransactionContext context)
        {
            // Target rows are removed before the assay row they belong to, both in the caller's
            // transaction.
            context.Connection.Execute($"DELETE FROM dbo.Target WHERE AssayID = @AssayID", new { AssayID = assayID }, context.Transaction);
            context.Connection.Execute($"DELETE FROM dbo.Assay WHERE AssayID = @AssayID", new { AssayID = assayID }, context.Transaction);
        }

        private static IEnumerable<Assay> SqlSelectAssays(SqlConnection connection, Guid? id = null)
        {
            var builder = new SqlBuilder();
            var select = builder.AddTemplate("SELECT AssayID as ID, Name, Analyte, Units FROM dbo.Assay /**where**/");
            if(id.HasValue)
            {
                builder.Where("AssayID = @AssayID", new { AssayID = id.Value });
            }
            var assays = connection.Query<Assay>(select.RawSql, select.Parameters);

            foreach (Assay assay in assays)
            {
                // One extra query per assay reads its target names and adds them to the assay
                // objects that are then returned.
                var targets = connection.Query<string>("SELECT Name FROM dbo.Target WHERE AssayID = @AssayID", new { AssayID = assay.ID });
                foreach(var target in targets)
                {
                    assay.AddTarget(target);
                }
            }
            return assays;
        }
    }
}
