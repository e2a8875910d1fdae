/*
 * Reads and writes concentration data sets, the sample rows that belong to them and the per-target
 * concentration values of each sample. Single data sets are loaded as objects through a SqlBuilder
 * query with optional filters. The reporting queries return DataTables built from joins of
 * ConcentrationDataSet, SampleConcentration and ConcentrationData. Those that take date ranges,
 * sample IDs and row limits build their SQL text from numbered placeholders and bracket-quoted
 * target names, and bind the other values as command parameters. Removal deletes each data set's
 * concentration values, then its samples, then the set itself inside one transaction, and the
 * insert helper is shared with the assay repository's save.
 */
using Dapper;
using Valvabex.Portal.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;

namespace Valvabex.Portal.Repository
{
    public class ConcentrationDataSetRepository : Repository
    {
        public ConcentrationDataSetRepository(DatabaseContext context) : base(context) { }

        public void Add(ConcentrationDataSet dataset)
        {
            // Writes only the data set row; its samples are not stored by this call.
            ExecuteTransaction(context => { SqlInsertConcentrationDataSet(dataset, context); });
        }

        public ConcentrationDataSet GetConcentrationDataSet(Guid id)
        {
            ConcentrationDataSet dataSet = null;
            ExecuteQuery(context =>
            {
                // Guid.Empty for the assay and MinValue for the start date switch those filters
                // off, so only the ID condition applies.
                var sets = SqlSelectConcentrationDataSets(context, id, Guid.Empty, DateTime.MinValue, DateTime.MinValue);
                dataSet = sets.FirstOrDefault();
            });
            return dataSet;
        }

        private static IEnumerable<ConcentrationDataSet> SqlSelectConcentrationDataSets(SqlConnection connection, Guid id, Guid assayID, DateTime startDate, DateTime endDate)
        {
            var builder = new SqlBuilder();
            var select = builder.AddTemplate("SELECT ConcentrationDataSetID as ID, AssayID, CreatedDate FROM dbo.ConcentrationDataSet /**where**/");
            if (id != Guid.Empty)
            {
                builder.Where("ConcentrationDataSetID = @ConcentrationDataSetID", new { ConcentrationDataSetID = id });
            }
            if (assayID != Guid.Empty)
            {
                builder.Where("AssayID = @AssayID", new { AssayID = assayID });
            }
            // The date range applies only when the start is not MinValue and the end is not
            // MaxValue. Two ordinary dates filter on CreatedDate, while MinValue as start with any
            // end, or MaxValue as end with any start, drops the date condition entirely.
            if (startDate != DateTime.MinValue && endDate != DateTime.MaxValue)
            {
                SqlDateTime sqlStart = SqlHelper.ToStartDate(startDate);
                SqlDateTime sqlEnd = SqlHelper.ToEndDate(endDate);
                builder.Where("CreatedDate >= @StartDate AND CreatedDate <= @EndDate", new { StartDate = sqlStart, EndDate = sqlEnd });
            }
            return connection.Query<ConcentrationDataSet>(select.RawSql, select.Parameters);
        }

        public DataTable GetConcentrationDataSetsTable(Guid assayID)
        {
            DataTable dataTable = new DataTable();
            ExecuteQuery(connection => {
                SqlCommand cmd = new SqlCommand("SELECT * FROM ConcentrationDataSet WHERE AssayID = @AssayID", connection);
                cmd.Parameters.AddWithValue("@AssayID", assayID);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public IEnumerable<ConcentrationDataSet> GetConcentrationDataSets(Guid assayID)
        {
            IEnumerable<ConcentrationDataSet> result = new List<ConcentrationDataSet>();
            ExecuteQuery(connection =>
            {
                // MinValue and MaxValue turn off the date condition, so every data set of the
                // assay is returned.
                result = SqlSelectConcentrationDataSets(connection, Guid.Empty, assayID, DateTime.MinValue, DateTime.MaxValue);
            });
            return result;
        }

        public IEnumerable<ConcentrationDataSet> GetConcentrationDataSets(Guid assayID, DateTime startDate, DateTime endDate)
        {
            IEnumerable<ConcentrationDataSet> result = new List<ConcentrationDataSet>();
            ExecuteQuery(connection =>
            {
                // Leaving either bound at its extreme value, a MinValue start or a MaxValue end,
                // disables the whole date filter and not just that side.
                result = SqlSelectConcentrationDataSets(connection, Guid.Empty, assayID, startDate, endDate);
            });
            return result;
        }

        public DataTable GetSampleConcentrations(Guid assayID)
        {
            // Returns one row per concentration value, so a sample appears once per target it has
            // data for, with the creation date of its data set and ordered by sample ID.
            string sqlQuery = @"SELECT sc.SampleID, sc.IsDeactivated, cd.Target, cd.Concentration, sc.Notes, c.CreatedDate from ConcentrationDataSet c
                                JOIN SampleConcentration sc ON c.ConcentrationDataSetID = sc.ConcentrationDataSetID 
                                JOIN ConcentrationData cd ON sc.SampleConcentrationID = cd.SampleConcentrationID 
                                WHERE c.AssayID = @AssayID 
                                ORDER BY sc.SampleID;";

            DataTable dataTable = new DataTable();
            ExecuteQuery(connection =>
            {
                SqlCommand cmd = new SqlCommand(sqlQuery, connection);
                cmd.Parameters.AddWithValue("@AssayID", assayID);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public void RemoveForAssay(Guid assayID)
        {
            IEnumerable<Guid> ids = new List<Guid>();
            // The IDs are read on a separate connection before the transaction starts; with no
            // data sets the transaction commits without deleting anything.
            ExecuteQuery(connection => {
                ids = connection.Query<Guid>("SELECT ConcentrationDataSetID FROM ConcentrationDataSet WHERE AssayID = @AssayID", new { AssayID = assayID });
            });
            ExecuteTransaction(context =>
            {
                foreach(var id in ids)
                {
                    // Each data set is cleared in turn inside the one transaction, so a failure on
                    // any of them undoes the deletes of all.
                    SqlDeleteConcentrationDataSet(id, context);
                }
            });
        }

        public DataTable GetDistinctSamples(Guid assayID, DateTime startDate, DateTime endDate, IEnumerable<string> sampleIDs, int maxRows = 0)
        {
            var start = SqlHelper.ToStartDate(startDate);
            var end = SqlHelper.ToEndDate(endDate);
            var topClause = SqlHelper.BuildTopClause(maxRows);

            var sampleCond = "";
            var sampleValues = new List<string>();
            // A null or empty list adds no sample condition; otherwise each ID gets its own
            // numbered placeholder. For example, IDs A and B give " AND SampleID IN
            // (@SampleID0,@SampleID1)", bound below as A and B.
            if(sampleIDs != null && sampleIDs.Any())
            {
                sampleValues = sampleIDs.ToList();
                var ids = string.Join(",", sampleValues.Select((i, index) => $"@SampleID{index}"));
                sampleCond = $" AND SampleID IN ({ids})";
            }

            // Groups the assay's sample rows in the date range by sample ID and counts replicates
            // and those with IsDeactivated = 1. Sorting by replicate count descending means
            // whatever limit topClause adds keeps the samples with the most replicates.
            string sqlQuery = $@"SELECT {topClause} COUNT(sampleID) as NumReplicates, SUM(CASE IsDeactivated WHEN 1 THEN 1 ELSE 0 END) as NumDeactivated, sc.SampleID
                                FROM ConcentrationDataSet c
                                JOIN SampleConcentration sc ON c.ConcentrationDataSetID = sc.ConcentrationDataSetID                                
                                WHERE c.AssayID = @AssayID AND (c.CreatedDate >= @StartDate AND c.CreatedDate <= @EndDate) {sampleCond} 
                                GROUP BY sc.SampleID 
                                ORDER BY NumReplicates DESC";

            DataTable dataTable = new DataTable();
            ExecuteQuery(connection =>
            {
                SqlCommand cmd = new SqlCommand(sqlQuery, connection);
                cmd.Parameters.AddWithValue("@AssayID", assayID);
                cmd.Parameters.AddWithValue("@StartDate", start);
                cmd.Parameters.AddWithValue("@EndDate", end);
                for (int index = 0; index < sampleValues.Count; index++)
                {
                    // Placeholder numbers match the positions used when the IN list was built; a
                    // null sample ID is bound as an empty string.
                    cmd.Parameters.AddWithValue($"@SampleID{index}", (object)sampleValues[index] ?? string.Empty);
                }
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public DataTable GetSampleConcentration(Guid assayID, IEnumerable<string> targets, DateTime startDate, DateTime endDate, IEnumerable<string> sampleIDs, int maxRows = 0)
        {
            // Each target name becomes a bracket-quoted column name used in both select lists and
            // in the PIVOT IN list, so the order of targets sets the order of the result columns.
            string cols = string.Join(", ", targets.Select(QuoteIdentifier));
            var start = SqlHelper.ToStartDate(startDate);
            var end = SqlHelper.ToEndDate(endDate);
            var topClause = SqlHelper.BuildTopClause(maxRows);

            var sampleCond = "";
            var sampleValues = new List<string>();
            if (sampleIDs != null && sampleIDs.Any())
            {
                sampleValues = sampleIDs.ToList();
                var ids = string.Join(",", sampleValues.Select((i, index) => $"@SampleID{index}"));
                sampleCond = $" AND SampleID IN ({ids})";
            }

            // PIVOT turns a sample's ConcentrationData rows into one row with a column per
            // requested target, holding the maximum Concentration for that target or NULL when the
            // sample has none. Samples with no concentration values at all drop out of the inner
            // join. Rows are ordered by sample, with the newest data set first.
            string sqlQuery = $@"SELECT {topClause} sc.SampleConcentrationID, sc.IsDeactivated, sc.SampleID, c.CreatedDate, {cols} FROM ConcentrationDataSet c
                                JOIN SampleConcentration sc ON c.ConcentrationDataSetID = sc.ConcentrationDataSetID
                                JOIN
                                (
                                    select SampleConcentrationId, {cols}
                                    from
                                (
                                    select SampleConcentrationID, Target, Concentration from ConcentrationData
                                ) d
                                pivot
                                (
                                    max(Concentration)
                                    for Target in ({cols})
                                ) piv
                                ) x ON x.SampleConcentrationID = sc.SampleConcentrationID
                                WHERE c.AssayID = @AssayID AND (c.CreatedDate >= @StartDate AND c.CreatedDate <= @EndDate) {sampleCond}
                                ORDER BY sc.SampleID, c.CreatedDate DESC";



            DataTable dataTable = new DataTable();
            ExecuteQuery(connection =>
            {
                SqlCommand cmd = new SqlCommand(sqlQuery, connection);
                cmd.Parameters.AddWithValue("@AssayID", assayID);
                cmd.Parameters.AddWithValue("@StartDate", start);
                cmd.Parameters.AddWithValue("@EndDate", end);
                for (int index = 0; index < sampleValues.Count; index++)
                {
                    cmd.Parameters.AddWithValue($"@SampleID{index}", (object)sampleValues[index] ?? string.Empty);
                }
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public DataTable GetSampleMetadata(Guid assayID)
        {
            DataTable dataTable = new DataTable();
            ExecuteQuery(connection =>
            {
                // NumSample counts every sample row of the assay. NumActive counts rows whose
                // IsDeactivated is anything other than 1, NULL included, because the CASE falls
                // through to ELSE.
                SqlCommand cmd = new SqlCommand("SELECT COUNT(*) AS NumSample, SUM(CASE sc.IsDeactivated WHEN 1 THEN 0 ELSE 1 END) AS NumActive \r\n                                                      FROM ConcentrationDataSet c \r\n                                                      JOIN SampleConcentration sc ON c.ConcentrationDataSetID = sc.ConcentrationDataSetID \r\n                                                      WHERE c.AssayID = @AssayID", connection);
                cmd.Parameters.AddWithValue("@AssayID", assayID);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public DataTable GetSamples(Guid concentrationDataSetID)
        {
            DataTable dataTable = new DataTable();
            ExecuteQuery(connection => {
                SqlCommand cmd = new SqlCommand("SELECT * FROM SampleConcentration WHERE ConcentrationDataSetID = @ConcentrationDataSetID", connection);
                cmd.Parameters.AddWithValue("@ConcentrationDataSetID", concentrationDataSetID);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        public DataTable GetConcentrations(Guid sampleConcentrationID)
        {
            DataTable dataTable = new DataTable();
            ExecuteQuery(connection => {
                SqlCommand cmd = new SqlCommand("SELECT * FROM ConcentrationData WHERE SampleConcentrationID = @SampleConcentrationID", connection);
                cmd.Parameters.AddWithValue("@SampleConcentrationID", sampleConcentrationID);
                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    dataTable.Load(sqlReader);
                }
            });
            return dataTable;
        }

        private static string QuoteIdentifier(string name)
        {
            // Wraps a name in brackets and doubles any closing bracket inside it, so a]b becomes
            // [a]]b]; null becomes [].
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Internal so AssayRepository.Save can write data sets inside its own transaction; it
        /// writes only the ConcentrationDataSet row.
        /// </summary>
        internal static void SqlInsertConcentrationDataSet(ConcentrationDataSet dataSet, TransactionContext context)
        {
            string sql = "INSERT INTO dbo.ConcentrationDataSet (ConcentrationDataSetID, AssayID, CreatedDate) VALUES (@ConcentrationDataSetID, @AssayID, @CreatedDate)";
            context.Connection.Execute(sql, new { ConcentrationDataSetID = dataSet.ID, AssayID = dataSet.AssayID, CreatedDate = dataSet.CreatedDate }, context.Transaction);
        }

        private static void SqlDeleteConcentrationDataSet(Guid datasetID, TransactionContext context)
        {
            // Concentration values go first, then the samples, then the set, so no row is left
            // pointing at one already removed.
            context.Connection.Execute("DELETE from ConcentrationData WHERE SampleConcentrationID IN (SELECT SampleConcentrationID FROM SampleConcentration where ConcentrationDataSetID = @ConcentrationDataSetID)", new { ConcentrationDataSetID = datasetID }, context.Transaction);
            context.Connection.Execute("DELETE from SampleConcentration WHERe ConcentrationDataSetID = @ConcentrationDataSetID", new { ConcentrationDataSetID = datasetID }, context.Transaction);
            context.Connection.Execute("DELETE FROM dbo.ConcentrationDataSet WHERE ConcentrationDataSetID = @ConcentrationDataSetID", new { ConcentrationDataSetID = datasetID }, context.Transaction);
        }
    }
}
