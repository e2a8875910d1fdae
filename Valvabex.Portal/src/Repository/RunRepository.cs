/*
 * Stores Run aggregates in SQL Server through Dapper and ADO.NET and reads them back, either as
 * Run objects or as DataTables for lists and reports. A Run is kept as one Run row plus child rows
 * in SampleRecord, SampleRecordPosition, VariantVariable and TipTypeCount. Writes go through
 * ExecuteTransaction, which hands a TransactionContext to private static helpers. Reads go through
 * ExecuteQuery with a bare connection, and a few go through ExecuteTransaction. Save first deletes
 * every stored row for the run, then inserts the object again. In every join, PositionType 0 is
 * the input position and PositionType 1 is the output position. The report queries fill Dapper
 * SqlBuilder templates and pivot VariantVariable rows into one column per variable name.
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
    /// <summary>
    /// Repository for Run aggregates and their child tables. Single-run reads rebuild a full Run
    /// object, with its sample records, positions, variables and tip counts, over one connection.
    /// List and report reads return untyped DataTables whose columns come straight from the SQL.
    /// </summary>
    public class RunRepository : Repository
    {
        public RunRepository(DatabaseContext context) : base(context)
        {
        }

        /// <summary>
        /// Removes the stored run and all of its child rows. It works from run.ID and from the
        /// object's sample record IDs, and it does this inside one transaction.
        /// </summary>
        public void Delete(Run run)
        {
            Validations.NotNull(run, "Run cannot be null");
            // SqlDeleteRun affects zero rows when nothing is stored under the ID, so deleting a
            // run that was never saved does nothing.
            ExecuteTransaction(context => SqlDeleteRun(run, context));
        }

        /// <summary>
        /// Acts as both insert and update. It deletes whatever is stored for run.ID and then writes
        /// the object again within the same transaction. Saving the same run twice therefore leaves
        /// one copy.
        /// </summary>
        public void Save(Run run)
        {
            Validations.NotNull(run, "Run cannot be null");
            ExecuteTransaction(context =>
            {
                // The delete must come first, because the insert adds rows without checking for
                // existing ones. Child rows of a run that has already been saved would otherwise
                // be duplicated.
                SqlDeleteRun(run, context);
                SqlInsertRun(run, context);
            });
        }

        /// <summary>
        /// Finds the run with the newest end date and time that has an output position on the given
        /// labware barcode, and loads it in full. Returns null when no output position matches.
        /// </summary>
        public Run GetLatestRunByOutputLabwareBarcode(string outputLabwareBarcode)
        {
            Validations.NotNullNorWhiteSpace(outputLabwareBarcode, "Missing output labware barcode");

            Run run = null;

            ExecuteQuery(connection =>
            {
                // Both lookups share one connection. The first query returns only the ID, and the
                // second builds the full Run from that ID.
                var id = SqlSelectLatestRunByOutputLabwareBarcode(outputLabwareBarcode, connection);

                // Guid.Empty is the no-match value from SqlSelectLatestRunByOutputLabwareBarcode,
                // so run keeps its initial null.
                if (id == Guid.Empty)
                    return;

                run = SqlSelectRunByID(id, connection);
            });

            return run;
        }

        /// <summary>
        /// Lists Run rows whose start falls on or after the start day and whose end falls on or
        /// before the end day. Newest end comes first.
        /// </summary>
        public DataTable GetRuns(DateTime startDate, DateTime endDate)
        {
            // The time of day is dropped and only the calendar day is kept, so a start in the
            // afternoon still matches runs from midnight of that day. DateTime.MinValue lies below
            // the range SqlDateTime can hold, so it maps to SqlDateTime.MinValue instead of being
            // converted.
            var start = startDate == DateTime.MinValue ? SqlDateTime.MinValue : new SqlDateTime(startDate.Year, startDate.Month, startDate.Day);
            var end = startDate == DateTime.MaxValue ? SqlDateTime.MaxValue : new SqlDateTime(endDate.Year, endDate.Month, endDate.Day);
            var table = new DataTable();

            ExecuteQuery(context =>
            {
                // Ordering by EndDate and then EndTime sorts by the full end moment, because date
                // and time are stored in separate columns.
                var command = new SqlCommand("SELECT * FROM Run WHERE StartDate >= @StartDate AND EndDate <= @EndDate ORDER BY EndDate DESC, EndTime DESC", context);
                command.Parameters.AddWithValue("@StartDate", start);
                command.Parameters.AddWithValue("@EndDate", end);
                using (SqlDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Loads the full Run for an ID, including all child collections. Returns null when no Run
        /// row has that ID.
        /// </summary>
        public Run GetRunByID(Guid id)
        {
            Run run = null;
            ExecuteQuery(connection =>
            {
                run = SqlSelectRunByID(id, connection);
            });
            return run;
        }

        /// <summary>
        /// Returns the raw SampleRecord rows of one run.
        /// </summary>
        public DataTable GetSampleRecords(Guid runID)
        {
            var table = new DataTable();

            ExecuteTransaction(context =>
            {
                // The command is given context.Transaction as well as the connection. SqlClient
                // will not execute a command on a connection with a pending local transaction
                // unless the command carries that transaction.
                var command = new SqlCommand("SELECT * FROM SampleRecord WHERE RunID = @RunID", context.Connection, context.Transaction);
                command.Parameters.Add("@RunID", SqlDbType.UniqueIdentifier).Value = runID;
                using (SqlDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            });

            return table;
        }


        /// <summary>
        /// Returns one row per sample record of the run, with its input and output positions side
        /// by side under Input and Output column prefixes.
        /// </summary>
        public DataTable GetSampleRecordsFlatten(Guid runID)
        {
            // Both joins are inner joins. A sample record that lacks either an input position or
            // an output position is left out of the result. A record with two positions of the
            // same type appears once for each combination.
            var query = @"SELECT 
	                            sr.SampleRecordID,
	                            sr.RunID,
	                            sr.SampleID,
	                            sr.KitCatalogNumber,
	                            sr.KitExpirationDate,
	                            sr.KitLotNumber,
	                            sr.IsTracked,
	                            inPos.LabwareBarcode	as InputLabwareBarcode,
	                            inPos.LabwareType		as InputLabwareType,
	                            inPos.DeckIndex			as InputDeckIndex,
	                            inPos.SampleBarcode		as InputSampleBarcode,
	                            inPos.SampleIndex		as InputSampleIndex,	                            
                                inPos.SampleType        as InputSampleType,
                                inPos.Concentration     as InputConcentration,
                                inPos.Notes				as InputNotes,
	                            outPos.LabwareBarcode	as OutputLabwareBarcode,
	                            outPos.LabwareType		as OutputLabwareType,
	                            outPos.DeckIndex		as OutputDeckIndex,
	                            outPos.SampleBarcode	as OutputSampleBarcode,
	                            outPos.SampleIndex		as OutputSampleIndex,	                            
                                outPos.SampleType       as OutputSampleType,         
                                outPos.Concentration    as OutputConcentration,
                                outPos.Notes			as OutputNotes
	                            FROM SampleRecord sr	                
	                            JOIN SampleRecordPosition inPos ON sr.SampleRecordID = inPos.SampleRecordID AND inPos.PositionType = 0
	                            JOIN SampleRecordPosition outPos ON sr.SampleRecordID = outPos.SampleRecordID AND outPos.PositionType = 1
	                            WHERE sr.RunID = @RunID";
            var table = new DataTable();

            ExecuteQuery(connection =>
            {
                using (var reader = connection.ExecuteReader(query, new { RunID = runID }))
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Same per-record rows as GetSampleRecordsFlatten, plus the run's own columns and one
        /// extra column per variant variable name.
        /// </summary>
        public DataTable GetSampleRecordsFlattenComplete(Guid runID)
        {
            // These are the distinct names across every stored run, not just this one. The result
            // gets a column for each name seen anywhere, and the column is null where this run has
            // no such variable.
            var variableNames = SqlSelectVaribleNames();

            var query = @"SELECT 
                                run.UserName,
	                            run.RunType,
	                            run.InstrumentSerialNumber,
	                            run.StartDate,
	                            run.StartTime,
	                            run.EndDate,
	                            run.EndTime,
	                            run.ProcessingMethodName,
	                            run.VariantName,
	                            sr.SampleRecordID,
	                            sr.RunID,
	                            sr.SampleID,
	                            sr.KitCatalogNumber,
	                            sr.KitExpirationDate,
	                            sr.KitLotNumber,
	                            sr.IsTracked,
	                            inPos.LabwareBarcode	as InputLabwareBarcode,
	                            inPos.LabwareType		as InputLabwareType,
	                            inPos.DeckIndex			as InputDeckIndex,
	                            inPos.SampleBarcode		as InputSampleBarcode,
	                            inPos.SampleIndex		as InputSampleIndex,	                            
                                inPos.SampleType        as InputSampleType,
                                inPos.Concentration     as InputConcentration,
                                inPos.Notes				as InputNotes,
	                            outPos.LabwareBarcode	as OutputLabwareBarcode,
	                            outPos.LabwareType		as OutputLabwareType,
	                            outPos.DeckIndex		as OutputDeckIndex,
	                            outPos.SampleBarcode	as OutputSampleBarcode,
	                            outPos.SampleIndex		as OutputSampleIndex,	                            
                                outPos.SampleType       as OutputSampleType,         
                                outPos.Concentration    as OutputConcentration,
                                outPos.Notes			as OutputNotes
                                /**select**/
                                FROM Run run
	                            JOIN SampleRecord sr on run.RunID = sr.RunID		                            
	                            JOIN SampleRecordPosition inPos ON sr.SampleRecordID = inPos.SampleRecordID AND inPos.PositionType = 0
	                            JOIN SampleRecordPosition outPos ON sr.SampleRecordID = outPos.SampleRecordID AND outPos.PositionType = 1
                                /**leftjoin**/
                                /**where**/";
            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(query);

            if(variableNames.Any())
            {
                // Each name is wrapped in brackets, with any closing bracket doubled, so it stays
                // one quoted identifier. For example, a]b becomes [a]]b]. Null names are dropped
                // here, because the DISTINCT query can return one.
                var columns = string.Join(",", variableNames.Where(n => n != null).Select(n => "[" + n.Replace("]", "]]") + "]"));
                builder.Select($",{columns}");
                // PIVOT turns each run's VariableName and VariableValue rows into one row per
                // RunID, with one column per listed name. MAX picks the largest value when a run
                // has the same name more than once. The LEFT JOIN keeps sample rows of runs that
                // have no variables.
                builder.LeftJoin($@"( SELECT * FROM 
						                (
							                SELECT RunID, VariableName, VariableValue FROM dbo.VariantVariable
						                ) d
						                PIVOT
						                (
							                MAX(VariableValue) 		
							                FOR VariableName IN ({columns})
						                ) piv
			                ) varVars ON sr.RunID = varVars.RunID");
            }

            // The run ID is passed as a parameter and merged into template.Parameters with any
            // other clause parameters.
            builder.Where("run.RunID = @RunID", new { RunID= runID });

            var table = new DataTable();

            ExecuteQuery(connnection =>
            {
                using (var reader = connnection.ExecuteReader(template.RawSql, template.Parameters))
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Returns the raw position rows of one sample record, both input and output.
        /// </summary>
        public DataTable GetSampleRecordPositions(Guid sampleRecordID)
        {
            var table = new DataTable();

            ExecuteTransaction(context =>
            {
                var command = new SqlCommand("SELECT * FROM SampleRecordPosition WHERE SampleRecordID = @SampleRecordID", context.Connection, context.Transaction);
                command.Parameters.Add("@SampleRecordID", SqlDbType.UniqueIdentifier).Value = sampleRecordID;
                using (SqlDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Returns the raw VariantVariable rows of one run, one row per stored variable.
        /// </summary>
        public DataTable GetVariantVariables(Guid runID)
        {
            var table = new DataTable();

            ExecuteTransaction(context =>
            {
                var command = new SqlCommand("SELECT * FROM VariantVariable WHERE RunID = @RunID", context.Connection, context.Transaction);
                command.Parameters.Add("@RunID", SqlDbType.UniqueIdentifier).Value = runID;
                using (SqlDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// The join yields one row per position. A sample record with an input and an output
        /// position therefore appears twice, once with each position's columns.
        /// </summary>
        public DataTable GetSamples(Guid runID)
        {
            var table = new DataTable();

            ExecuteQuery(connection =>
            {
                var command = new SqlCommand("SELECT * FROM SampleRecord sr JOIN SampleRecordPosition srp ON sr.SampleRecordID = srp.SampleRecordID WHERE RunID = @RunID", connection);
                command.Parameters.Add("@RunID", SqlDbType.UniqueIdentifier).Value = runID;
                using (SqlDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Returns the raw TipTypeCount rows of one run, one row per tip type that was saved.
        /// </summary>
        public DataTable GetTipTypeCounts(Guid runID)
        {
            var table = new DataTable();

            ExecuteTransaction(context =>
            {
                var command = new SqlCommand("SELECT * FROM TipTypeCount WHERE RunID = @RunID", context.Connection, context.Transaction);
                command.Parameters.Add("@RunID", SqlDbType.UniqueIdentifier).Value = runID;
                using (SqlDataReader reader = command.ExecuteReader())
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Gives the SampleID recorded against an output sample barcode in the run that ended most
        /// recently. Returns null when no output position has that barcode.
        /// </summary>
        public string GetLatestSampleIDByOutputSampleBarcode(string outputSampleBarcode)
        {
            Validations.NotNullNorWhiteSpace(outputSampleBarcode, "Missing output sample barcode");

            string sampleID = null;

            ExecuteQuery(connection =>
            {
                sampleID = SqlSelectLatestSampleIDByOutputSampleBarcode(outputSampleBarcode, connection);
            });

            return sampleID;
        }

        /// <summary>
        /// Reads every distinct variable name in VariantVariable across all runs. The report
        /// queries use these names as pivot column names.
        /// </summary>
        private IEnumerable<string> SqlSelectVaribleNames()
        {
            IEnumerable<string> variableColumnNames = null;
            ExecuteQuery(connection =>
            {
                variableColumnNames = connection.Query<string>("SELECT DISTINCT VariableName FROM VariantVariable");
            });

            return variableColumnNames;
        }

        /// <summary>
        /// Report of sample records across runs, one row per record with input and output positions
        /// and one column per variant variable name. Filters are optional and combined with AND.
        /// Null or empty lists are ignored, and the dates count only when both are set.
        /// </summary>
        public DataTable GetRuns(IEnumerable<string> sampleIDList, DateTime startDate, DateTime endDate, IEnumerable<RunType> runTypes, int maxRows = 0)
        {
            var variableNames = SqlSelectVaribleNames();

            // The clause text from SqlHelper.BuildTopClause is placed at {0}, ahead of the first
            // selected column, so any row limit is applied after the ordering.
            var topClause = SqlHelper.BuildTopClause(maxRows);

            // string.Format fills only {0}. The query has no other braces, so the Dapper
            // placeholders pass through unchanged.
            var query = string.Format(@"
                 SELECT 
                    {0} 
	                sr.SampleID,
	                run.UserName,
	                run.RunType,
	                run.InstrumentSerialNumber,
	                run.StartDate,
	                run.StartTime,
	                run.EndDate,
	                run.EndTime,
	                run.ProcessingMethodName,
	                run.VariantName,
	                sr.KitCatalogNumber,
	                sr.KitExpirationDate,
	                sr.KitLotNumber,
	                inPos.LabwareBarcode	as InputLabwareBarcode,
	                inPos.DeckIndex			as InputDeckIndex,
	                inPos.SampleBarcode		as InputSampleBarcode,
	                inPos.SampleIndex		as InputSampleIndex,
                    inPos.SampleType        as InputSampleType,
                    inPos.Concentration     as InputConcentration,
	                inPos.Notes				as InputNotes,
	                outPos.LabwareBarcode	as OutputLabwareBarcode,
	                outPos.DeckIndex		as OutputDeckIndex,
	                outPos.SampleBarcode	as OutputSampleBarcode,
	                outPos.SampleIndex		as OutputSampleIndex,
                    outPos.SampleType       as OutputSampleType,                
                    outPos.Concentration    as OutputConcentration,
	                outPos.Notes			as OutputNotes
	                /**select**/
	                FROM Run run
	                JOIN SampleRecord sr on run.RunID = sr.RunID		
	                JOIN SampleRecordPosition inPos ON sr.SampleRecordID = inPos.SampleRecordID AND inPos.PositionType = 0
	                JOIN SampleRecordPosition outPos ON sr.SampleRecordID = outPos.SampleRecordID AND outPos.PositionType = 1
	                /**leftjoin**/                
                    /**where**/            
                    /**orderby**/", topClause);


            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(query);

            if (variableNames.Any())
            {
                // Same quoting and null handling as in GetSampleRecordsFlattenComplete. The
                // resulting column list is used twice: in the select list and in the PIVOT IN
                // list.
                var columns = string.Join(",", variableNames.Where(n => n != null).Select(n => "[" + n.Replace("]", "]]") + "]"));
                builder.Select($",{columns}");
                builder.LeftJoin($@"( SELECT * FROM 
						                (
							                SELECT RunID, VariableName, VariableValue FROM dbo.VariantVariable
						                ) d
						                PIVOT
						                (
							                MAX(VariableValue) 		
							                FOR VariableName IN ({columns})
						                ) piv
			                ) varVars ON sr.RunID = varVars.RunID");
            }

            // An empty run type list means all run types, not none.
            if(runTypes != null && runTypes.Any())
            {
                // The enum values are cast to int before being joined, so the IN list holds only
                // integer literals, for example "0,2".
                var runTypeString = string.Join(",", runTypes.Select(t => (int)t));
                builder.Where($"(run.RunType IN ({runTypeString}))");
            }
                                 
            // The date filter applies only when both bounds are given. A run matches if either its
            // start date or its end date lies inside the inclusive range, so a run that spans the
            // whole range without starting or ending inside it is not matched.
            if (startDate != DateTime.MinValue && endDate != DateTime.MaxValue)
            {
                builder.Where("((run.StartDate BETWEEN @StartDate AND @EndDate) OR (run.EndDate BETWEEN @StartDate AND @EndDate))",new { StartDate = startDate, EndDate = endDate });
            }

            if(sampleIDList != null && sampleIDList.Any())
            {
                // One list of search strings is matched against the sample ID and against the
                // labware and sample barcodes of both positions. Dapper expands IN @SampleIDs into
                // one parameter per item, and the list is materialized so it is enumerated only
                // once.
                builder.Where("((sr.SampleID) IN @SampleIDs" +
                                " OR (inPos.LabwareBarcode) IN @SampleIDs" +
                                " OR (outPos.LabwareBarcode) IN @SampleIDs" +
                                " OR (inPos.SampleBarcode) IN @SampleIDs" +
                                " OR (outPos.SampleBarcode) IN @SampleIDs" +
                              ")", new { SampleIDs = sampleIDList.ToList() });
            }

            // Newest start first. Ordering by date and then time gives the full start moment.
            builder.OrderBy("run.StartDate DESC,run.StartTime DESC");


            var table = new DataTable();

            ExecuteQuery(connnection =>
            {
                using (var reader = connnection.ExecuteReader(template.RawSql, template.Parameters))
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Lists sample records of the given run types with one column per variant variable of the
        /// given variable types, for a report template. StartDateTime and EndDateTime join each
        /// run's date and time columns. Sample IDs and dates filter as in the other GetRuns.
        /// </summary>
        public DataTable GetRuns(IEnumerable<VariantVariableType> variableTypes, IEnumerable<RunType> runTypes, IEnumerable<string> sampleIDList, DateTime startDate, DateTime endDate)
        {
            // Null variableTypes is treated as empty. Duplicates are removed, so each type is sent
            // once in the IN list.
            var types = (variableTypes ?? new VariantVariableType[0]).Select(t => (int)t).Distinct().ToList();
            IEnumerable<string> variableNames = new string[0];
            // With no types requested, the names query is skipped. variableNames stays empty, and
            // no pivot columns or join are added below.
            if (types.Any())
            {
                ExecuteQuery(connection =>
                {
                    // Only names of variables that have one of the requested types become columns.
                    variableNames = connection.Query<string>("SELECT DISTINCT VariableName FROM dbo.VariantVariable WHERE VariableType IN @VariableTypes", new { VariableTypes = types });
                });
            }

            var query = @"SELECT
                    sr.SampleID,
                    run.RunType,
                    CAST(run.StartDate AS DATETIME) + CAST(run.StartTime AS DATETIME) as StartDateTime,
                    run.UserName,
                    run.InstrumentSerialNumber,
                    CAST(run.EndDate AS DATETIME) + CAST(run.EndTime AS DATETIME) as EndDateTime,
                    run.ProcessingMethodName,
                    run.VariantName,
                    inPos.LabwareBarcode    as InputLabwareBarcode,
                    inPos.DeckIndex         as InputDeckIndex,
                    inPos.SampleBarcode     as InputSampleBarcode,
                    inPos.SampleIndex       as InputSampleIndex,
                    inPos.Notes             as InputNotes,
                    outPos.LabwareBarcode   as OutputLabwareBarcode,
                    outPos.DeckIndex        as OutputDeckIndex,
                    outPos.SampleBarcode    as OutputSampleBarcode,
                    outPos.SampleIndex      as OutputSampleIndex,
                    outPos.Notes            as OutputNotes,
                    sr.KitCatalogNumber,
                    sr.KitLotNumber,
                    sr.KitExpirationDate
                    /**select**/
                    FROM Run run
                    JOIN SampleRecord sr on run.RunID = sr.RunID
                    JOIN SampleRecordPosition inPos ON sr.SampleRecordID = inPos.SampleRecordID AND inPos.PositionType = 0
                    JOIN SampleRecordPosition outPos ON sr.SampleRecordID = outPos.SampleRecordID AND outPos.PositionType = 1
                    /**leftjoin**/
                    /**where**/
                    /**orderby**/";

            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(query);

            // Null names are removed before the check, so a result that holds only nulls adds no
            // pivot.
            var names = variableNames.Where(n => n != null).ToList();
            if (names.Any())
            {
                var columns = string.Join(",", names.Select(n => "[" + n.Replace("]", "]]") + "]"));
                builder.Select($",{columns}");
                // The pivot source is filtered by the same types as the names query. A variable of
                // another type that shares a listed name therefore cannot fill that column.
                // @VariableTypes reaches the query through this join's parameters.
                builder.LeftJoin($@"( SELECT * FROM
                                        (
                                            SELECT RunID, VariableName, VariableValue FROM dbo.VariantVariable WHERE VariableType IN @VariableTypes
                                        ) d
                                        PIVOT
                                        (
                                            MAX(VariableValue)
                                            FOR VariableName IN ({columns})
                                        ) piv
                            ) varVars ON sr.RunID = varVars.RunID", new { VariableTypes = types });
            }

            if (runTypes != null && runTypes.Any())
            {
                // Unlike the other GetRuns overload, the run types go in as a parameter list that
                // Dapper expands, with duplicates removed.
                builder.Where("(run.RunType IN @RunTypes)", new { RunTypes = runTypes.Select(t => (int)t).Distinct().ToList() });
            }

            if (startDate != DateTime.MinValue && endDate != DateTime.MaxValue)
            {
                builder.Where("((run.StartDate BETWEEN @StartDate AND @EndDate) OR (run.EndDate BETWEEN @StartDate AND @EndDate))", new { StartDate = startDate, EndDate = endDate });
            }

            if (sampleIDList != null && sampleIDList.Any())
            {
                builder.Where("((sr.SampleID) IN @SampleIDs" +
                                " OR (inPos.LabwareBarcode) IN @SampleIDs" +
                                " OR (outPos.LabwareBarcode) IN @SampleIDs" +
                                " OR (inPos.SampleBarcode) IN @SampleIDs" +
                                " OR (outPos.SampleBarcode) IN @SampleIDs" +
                              ")", new { SampleIDs = sampleIDList.ToList() });
            }

            builder.OrderBy("run.StartDate DESC,run.StartTime DESC");

            var table = new DataTable();

            ExecuteQuery(connnection =>
            {
                using (var reader = connnection.ExecuteReader(template.RawSql, template.Parameters))
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Counts sample records per kit catalog number and rounds the count up to whole kits of
        /// 48. For example, 100 records give 100 / 48.0 ≈ 2.08, which rounds up to 3 kits.
        /// </summary>
        public DataTable GetMaxwellCartridgeConsumption(DateTime startDate, DateTime endDate)
        {
            // Dividing by 48.0 keeps the division decimal so CEILING can round up. Integer
            // division of COUNT by 48 would truncate first. COUNT(sr.SampleID) skips records whose
            // SampleID is null.
            var query = @"SELECT sr.KitCatalogNumber as Catalog,
                                    COUNT(sr.SampleID) as Cartridges,
                                    CEILING(COUNT(sr.SampleID)/48.0) as Kits
                                    FROM Run r JOIN SampleRecord sr ON r.RunID = sr.RunID                             
                                    /**where**/
                                    GROUP BY sr.KitCatalogNumber";
            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(query);
            // Records from runs with RunType 0 always count. Records from Maxwell runs count only
            // when IsTracked is 0. Both values go into the SQL as integer literals.
            builder.Where($"((r.RunType = 0) OR (r.RunType = {(int)RunType.Maxwell} AND sr.IsTracked = 0))");
            // As in GetRuns, a run is in range if its start date or its end date lies within the
            // inclusive bounds, and the filter is skipped unless both bounds are set.
            if (startDate != DateTime.MinValue && endDate != DateTime.MaxValue)
            {
                builder.Where("((r.StartDate BETWEEN @StartDate AND @EndDate) OR (r.EndDate BETWEEN @StartDate AND @EndDate))", new { StartDate = startDate, EndDate = endDate });
            }

            var table = new DataTable();

            ExecuteQuery(connnection =>
            {
                using (var reader = connnection.ExecuteReader(template.RawSql, template.Parameters))
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Counts sample records per kit catalog number, only from Robotic runs, optionally within
        /// a date range.
        /// </summary>
        public DataTable GetCatalogSampleConsumption(DateTime startDate, DateTime endDate)
        {
            var query = @"SELECT sr.KitCatalogNumber as Catalog, 
                                    COUNT(sr.SampleID) as Samples 
                                    FROM Run r JOIN SampleRecord sr ON r.RunID = sr.RunID
                                    /**where**/
                                    GROUP BY sr.KitCatalogNumber";
            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(query);
            builder.Where($"(r.RunType = {(int)RunType.Robotic})");            
            if (startDate != DateTime.MinValue && endDate != DateTime.MaxValue)
            {
                builder.Where("((r.StartDate BETWEEN @StartDate AND @EndDate) OR (r.EndDate BETWEEN @StartDate AND @EndDate))", new { StartDate = startDate, EndDate = endDate });
            }

            var table = new DataTable();

            ExecuteQuery(connnection =>
            {
                using (var reader = connnection.ExecuteReader(template.RawSql, template.Parameters))
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Sums stored tip counts per tip type over all run types and rounds up to racks of 96. For
        /// example, 200 tips give 200 / 96.0 ≈ 2.08, which rounds up to 3 racks.
        /// </summary>
        public DataTable GetTipConsumption(DateTime startDate, DateTime endDate)
        {
            var query = @"SELECT t.TipType as Type,
                                    SUM(t.TipCount) as Tips,
                                    CEILING(SUM(t.TipCount)/96.0) as TipRacks
                                    FROM Run r JOIN TipTypeCount t ON r.RunID = t.RunID
                                    /**where**/
                                    GROUP BY t.TipType";
            var builder = new Dapper.SqlBuilder();
            var template = builder.AddTemplate(query);
            
            // This is the only filter, so with both bounds unset every stored run is counted.
            if (startDate != DateTime.MinValue && endDate != DateTime.MaxValue)
            {
                builder.Where("((r.StartDate BETWEEN @StartDate AND @EndDate) OR (r.EndDate BETWEEN @StartDate AND @EndDate))", new { StartDate = startDate, EndDate = endDate });
            }

            var table = new DataTable();

            ExecuteQuery(connnection =>
            {
                using (var reader = connnection.ExecuteReader(template.RawSql, template.Parameters))
                    table.Load(reader);
            });

            return table;
        }

        /// <summary>
        /// Writes the whole aggregate. The Run row goes first, then each sample record followed by
        /// its positions, then the variables, then the tip counts. Parent rows are written before
        /// the rows that carry their IDs. Every statement passes context.Transaction so it runs
        /// inside the caller's transaction.
        /// </summary>
        private static void SqlInsertRun(Run run, TransactionContext context)
        {
            var query = "INSERT INTO dbo.Run (" +
                                                " RunID, " +
                                                "InstrumentSerialNumber, " +
                                                "UserName, " +
                                                "RunType, " +
                                                "StartDate, " +
                                                "StartTime, " +
                                                "EndDate, " +
                                                "EndTime, " +
                                                "ProcessingMethodName, " +
                                                "VariantName, " +
                                                "RunState) VALUES (" +
                                                "@RunID, " +
                                                "@InstrumentSerialNumber, " +
                                                "@UserName, " +
                                                "@RunType," +
                                                "@StartDate, " +
                                                "@StartTime, " +
                                                "@EndDate, " +
                                                "@EndTime, " +
                                                "@ProcessingMethodName, " +
                                                "@VariantName, " +
                                                "@RunState)";

            // StartTime and EndTime are each split into a date column and a time-of-day column.
            // SqlSelectRunByID joins them back with Date.Add(TimeOfDay). Enums are stored as their
            // int values.
            context.Connection.Execute(query, new
            {
                RunID = run.ID,
                InstrumentSerialNumber = run.InstrumentSerialNumber,
                UserName = run.UserName,
                RunType = (int)run.RunType,
                RunState = (int)run.RunState,
                StartDate = run.StartTime.Date,
                StartTime = run.StartTime.TimeOfDay,
                EndDate = run.EndTime.Date,
                EndTime = run.EndTime.TimeOfDay,
                ProcessingMethodName = run.ProcessingMethodName,
                VariantName = run.VariantName
            }, context.Transaction);

            foreach (SampleRecord sampleRecord in run.SampleRecords)
            {
                query = "INSERT INTO dbo.SampleRecord (" +
                            "SampleRecordID, " +
                            "SampleID, " +
                            "RunID, " +
                            "KitCatalogNumber, " +
                            "KitLotNumber, " +
                            "KitExpirationDate, " +
                            "IsTracked) " +
                            "VALUES (" +
                            "@SampleRecordID, " +
                            "@SampleID, " +
                            "@RunID, " +
                            "@KitCatalogNumber, " +
                            "@KitLotNumber, " +
                            "@KitExpirationDate, " +
                            "@IsTracked)";

                // Each record is stored under run.ID, whatever run the record object came from.
                context.Connection.Execute(query, new
                {
                    SampleRecordID = sampleRecord.ID,
                    SampleID = sampleRecord.SampleID,
                    RunID = run.ID,
                    KitCatalogNumber = sampleRecord.KitCatalogNumber,
                    KitLotNumber = sampleRecord.KitLotNumber,
                    KitExpirationDate = sampleRecord.KitExpirationDate,
                    IsTracked = sampleRecord.IsTracked,
                }, context.Transaction);

                // PositionType holds the int value of pos.Type. The read queries treat 0 as the
                // input position and 1 as the output position.
                foreach (var pos in sampleRecord.Positions)
                {
                    query = "INSERT INTO dbo.SampleRecordPosition (" +
                                "SampleRecordID, " +
                                "PositionType, " +
                                "LabwareType, " +
                                "LabwareBarcode, " +
                                "DeckIndex, " +
                                "SampleBarcode, " +
                                "SampleIndex, " +
                                "Notes," +
                                "Concentration," +
                                "Dilution," +
                                "Volume," +
                                "Tag," +
                                "SampleType) VALUES (" +
                                "@SampleRecordID, " +
                                "@PositionType," +
                                "@LabwareType, " +
                                "@LabwareBarcode, " +
                                "@DeckIndex, " +
                                "@SampleBarcode, " +
                                "@SampleIndex, " +
                                "@Notes," +
                                "@Concentration," +
                                "@Dilution," +
                                "@Volume," +
                                "@Tag," +
                                "@SampleType)";

                    context.Connection.Execute(query, new
                    {
                        SampleRecordID = sampleRecord.ID,
                        PositionType = (int)pos.Type,
                        LabwareType = pos.LabwareType,
                        LabwareBarcode = pos.LabwareBarcode,
                        DeckIndex = pos.DeckIndex,
                        SampleBarcode = pos.SampleBarcode,
                        SampleIndex = pos.SampleIndex,
                        Notes = pos.Notes,
                        Concentration = pos.Concentration,
                        Dilution = pos.Dilution,
                        Volume = pos.Volume,
                        Tag = pos.Tag,
                        SampleType = pos.SampleType
                    }, context.Transaction);
                }
            }

            // Each variable becomes its own row. Two variables with the same name are both stored,
            // and the pivot reports only the larger value.
            foreach (var variable in run.VarientVariables)
            {
                query = "INSERT INTO dbo.VariantVariable (" +
                                "RunID, " +
                                "VariableName, " +
                                "VariableValue, " +
                                "VariableType) VALUES (" +
                                "@RunID, " +
                                "@VariableName, " +
                                "@VariableValue, " +
                                "@VariableType)";

                context.Connection.Execute(query, new
                {
                    RunID = run.ID,
                    VariableName = variable.Name,
                    VariableValue = variable.Value,
                    VariableType = (int)variable.Type
                }, context.Transaction);
            }

            // One row per tip type in run.TipTypes, with the count taken from run.GetTipCount for
            // that type.
            foreach (var tipType in run.TipTypes)
            {
                query = "INSERT INTO dbo.TipTypeCount (" +
                    "RunID, " +
                    "TipType, " +
                    "TipCount) VALUES (" +
                    "@RunID, " +
                    "@TipType, " +
                    "@TipCount)";

                context.Connection.Execute(query, new
                {
                    RunID = run.ID,
                    TipType = tipType,
                    TipCount = run.GetTipCount(tipType)
                }, context.Transaction);
            }
        }

        /// <summary>
        /// Deletes child rows before parent rows: tip counts, variables, positions, records, and
        /// finally the Run row. Rows still referenced by a child are therefore never removed first.
        /// </summary>
        private static void SqlDeleteRun(Run run, TransactionContext context)
        {
            //Delete tip type counts
            var query = "DELETE FROM dbo.TipTypeCount WHERE RunID = @RunID";
            context.Connection.Execute(query, new { RunID = run.ID }, context.Transaction);

            //Delete variant variables
            query = "DELETE FROM dbo.VariantVariable WHERE RunID = @RunID";
            context.Connection.Execute(query, new { RunID = run.ID }, context.Transaction);

            //Delete positions
            foreach (var record in run.SampleRecords)
            {
                // This loop removes positions keyed by the record IDs in the object, whichever run
                // stores those records. Save relies on this before it inserts those IDs again.
                query = "DELETE FROM dbo.SampleRecordPosition WHERE SampleRecordID = @SampleRecordID";
                context.Connection.Execute(query, new { SampleRecordID = record.ID }, context.Transaction);
            }

            // Positions of stored sample records that are no longer in the run object are deleted too.
            query = "DELETE FROM dbo.SampleRecordPosition WHERE SampleRecordID IN (SELECT SampleRecordID FROM dbo.SampleRecord WHERE RunID = @RunID)";
            context.Connection.Execute(query, new { RunID = run.ID }, context.Transaction);

            //Delete sample records
            query = "DELETE FROM dbo.SampleRecord WHERE RunID = @RunID";
            context.Connection.Execute(query, new { RunID = run.ID }, context.Transaction);

            //Delete run
            query = "DELETE FROM Run WHERE RunID = @RunID";
            context.Connection.Execute(query, new { RunID = run.ID }, context.Transaction);
        }

        /// <summary>
        /// Returns the RunID of the most recently ended run that has an output position on the
        /// barcode. Returns Guid.Empty when none match. Both sides are upper-cased, so letter case
        /// does not affect the match.
        /// </summary>
        private static Guid SqlSelectLatestRunByOutputLabwareBarcode(string outputLabwareBarcode, SqlConnection connection)
        {
            var query = "SELECT TOP 1 r.RunID " +
                                "FROM Run r JOIN SampleRecord sr ON r.RunID = sr.RunID " +
                                "JOIN SampleRecordPosition outPos ON sr.SampleRecordID = outPos.SampleRecordID AND outPos.PositionType = 1 " +
                                "WHERE Upper(outPos.LabwareBarcode) = Upper(@OutputLabwareBarcode) " +
                                "ORDER BY r.EndDate DESC, r.EndTime DESC";

            // TOP 1 with the ORDER BY limits the result to at most one ID, so First returns the
            // newest match.
            var ids = connection.Query<Guid>(query, new { OutputLabwareBarcode = outputLabwareBarcode });
            if (ids.Any() == false)
                return Guid.Empty;

            return ids.First();
        }

        /// <summary>
        /// The barcode is compared as stored, without the Upper folding used for labware barcodes,
        /// so case handling follows the column's collation. FirstOrDefault returns null when no row
        /// matches.
        /// </summary>
        private static string SqlSelectLatestSampleIDByOutputSampleBarcode(string outputSampleBarcode, SqlConnection connection)
        {
            var query = "SELECT TOP 1 sr.SampleID " +
                               "FROM Run r JOIN SampleRecord sr ON r.RunID = sr.RunID " +
                               "JOIN SampleRecordPosition outPos ON sr.SampleRecordID = outPos.SampleRecordID AND outPos.PositionType = 1 " +
                               "WHERE outPos.SampleBarcode = @OutputSampleBarcode " +
                               "ORDER BY r.EndDate DESC, r.EndTime DESC";

            return connection.Query<string>(query, new { OutputSampleBarcode = outputSampleBarcode }).FirstOrDefault();
        }

        /// <summary>
        /// Builds a Run from its Run row and then fills its sample records, variables and tip
        /// counts over the same connection. Returns null, with no further queries, when the ID is
        /// not stored.
        /// </summary>
        private static Run SqlSelectRunByID(Guid id, SqlConnection connection)
        {
            var query = "SELECT " +
                                "RunID," +
                                "InstrumentSerialNumber," +
                                "UserName," +
                                "RunType," +
                                "RunState," +
                                "StartDate,StartTime," +
                                "EndDate,EndTime," +
                                "ProcessingMethodName," +
                                "VariantName " +
                                "FROM dbo.Run WHERE RunID = @RunID";

            // The row is dynamic, so each column is read by name and converted when it is assigned
            // to the typed property.
            var row = connection.Query(query, new { RunID = id }).FirstOrDefault();
            if (row == null)
                return null;


            Run run = new Run();
            run.ID = row.RunID;
            run.InstrumentSerialNumber = row.InstrumentSerialNumber;
            run.UserName = row.UserName;
            // RunType and RunState are stored as ints and cast back to their enums.
            run.RunType = (RunType)row.RunType;
            run.RunState = (RunState)row.RunState;
            // The stored date plus the stored time of day restores the full moment that
            // SqlInsertRun split into two columns.
            run.StartTime = row.StartDate.Add(row.StartTime);
            run.EndTime = row.EndDate.Add(row.EndTime);
            run.ProcessingMethodName = row.ProcessingMethodName;
            run.VariantName = row.VariantName;

            SqlSelectSampleRecords(run, connection);
            SqlSelectVarientVariables(run, connection);
            SqlSelectTipTypeCounts(run, connection);

            return run;
        }
       
        /// <summary>
        /// Adds the run's stored records to the run and then loads positions for every record the
        /// run holds.
        /// </summary>
        private static void SqlSelectSampleRecords(Run run, SqlConnection connection)
        {
            // SampleRecordID is aliased to ID so Dapper can map it onto the record's ID property.
            var query = "SELECT SampleRecordID as ID, SampleID, KitCatalogNumber, KitLotNumber, KitExpirationDate, IsTracked " +
                               "FROM dbo.SampleRecord WHERE RunID = @RunID";

            var rows = connection.Query<SampleRecord>(query, new { RunID = run.ID });
            foreach (var row in rows)
                run.InnerAddSampleRecord(row);

            foreach (var record in run.SampleRecords)
            {
                // Clearing first means each record's position list holds only the rows read for it
                // here.
                record.Positions.Clear();
                SqlSelectSampleRecordPositions(record, connection);
            }
        }

        private static void SqlSelectSampleRecordPositions(SampleRecord sampleRecord, SqlConnection connection)
        {
            // PositionType is aliased to Type so Dapper maps it onto the position's Type property.
            var query = "SELECT SampleRecordID, PositionType as Type, LabwareType, LabwareBarcode, DeckIndex, " +
                               "SampleBarcode, SampleIndex, Notes, Concentration, Volume, Dilution, Tag, SampleType " +
                               "FROM dbo.SampleRecordPosition WHERE SampleRecordID = @SampleRecordID";

            var rows = connection.Query<SampleRecordPosition>(query, new { SampleRecordID = sampleRecord.ID });
            foreach (var row in rows)
                sampleRecord.Positions.Add(row);
        }

        private static void SqlSelectVarientVariables(Run run, SqlConnection connection)
        {
            // Aliases to Name, Value and Type let Dapper fill VariantVariable without any manual
            // mapping.
            var query = "SELECT VariableName as Name, VariableValue as Value, VariableType as Type FROM dbo.VariantVariable WHERE RunID = @RunID";
            var rows = connection.Query<VariantVariable>(query, new { RunID = run.ID });
            foreach (var row in rows)
                run.InnerAddVariable(row);
        }

        private static void SqlSelectTipTypeCounts(Run run, SqlConnection connection)
        {
            var query = "SELECT TipType, TipCount FROM dbo.TipTypeCount WHERE RunID = @RunID";
            // Each row gives one tip type and its stored count. These are passed to SetTipCount,
            // which is the same accessor pair that SqlInsertRun reads through GetTipCount.
            var rows = connection.Query(query, new { RunID = run.ID });
            foreach (var row in rows)
                run.SetTipCount(row.TipType, row.TipCount);
        }
    }
}
