/*
 * Reads and writes sample concentration rows and their child ConcentrationData rows with Dapper.
 * Reads go through ExecuteQuery and writes through ExecuteTransaction, whose TransactionContext
 * must be passed to every command so that the command joins the transaction. Each sample and assay
 * pair is meant to have a single active row, with IsDeactivated = 0. Activate switches the active
 * row in one transaction, Add inserts new rows, and Save replaces a row by deleting it and
 * inserting it again. Lookups by sample resolve an ID first and then load the full object, with
 * its concentrations, through SqlSelect.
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
    public class SampleConcentrationRepository : Repository
    {
        public SampleConcentrationRepository(DatabaseContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns Guid.Empty when the sample has no active row for the assay; callers such as
        /// GetActive and the import service treat that value as "none". The assay is reached
        /// through the joined dataset, because SampleConcentration itself holds only the dataset
        /// ID.
        /// </summary>
        public Guid GetActiveID(string sampleID, Guid assayID)
        {
            var id = Guid.Empty;
            ExecuteQuery(connection => {
                var ids = connection.Query<Guid>(
                    @"SELECT sc.SampleConcentrationID FROM SampleConcentration sc 
                                    JOIN ConcentrationDataSet ds ON sc.ConcentrationDataSetID = ds.ConcentrationDataSetID 
                                    WHERE ds.AssayID = @AssayID AND sc.SampleID = @SampleID AND sc.IsDeactivated = 0",
                    new { AssayID = assayID, SampleID = sampleID });
                id = ids.FirstOrDefault();
            });
            return id;
        }

        /// <summary>
        /// Unlike GetActiveID, this query ignores IsDeactivated, so when several rows match, the
        /// one returned depends on the order SQL Server gives them, because there is no ORDER BY.
        /// </summary>
        public SampleConcentration GetBySampleID(string sampleID, Guid assayID)
        {
            var id = Guid.Empty;
            ExecuteQuery(connection => {
                var ids = connection.Query<Guid>(
                    @"SELECT sc.SampleConcentrationID FROM SampleConcentration sc 
                                    JOIN ConcentrationDataSet ds ON sc.ConcentrationDataSetID = ds.ConcentrationDataSetID 
                                    WHERE ds.AssayID = @AssayID AND sc.SampleID = @SampleID",
                    new { AssayID = assayID, SampleID = sampleID });
                id = ids.FirstOrDefault();
            });
            if(id == Guid.Empty)
            {
                return null;
            }
            return GetByID(id);
        }

        public SampleConcentration GetActive(string sampleID, Guid assayID)
        {
            var active = GetActiveID(sampleID, assayID);
            if (active == Guid.Empty)
            {
                return null;
            }
            return GetByID(active);
        }

        /// <summary>
        /// Returns null when no row matches. SqlSelect skips the ID filter when id is Guid.Empty,
        /// so that value would select from every row and return only the first.
        /// </summary>
        public SampleConcentration GetByID(Guid id)
        {
            SampleConcentration sample = null;
            ExecuteQuery(connection =>
            {
                var result = SqlSelect(connection, id, null, null);
                sample = result.FirstOrDefault();
            });
            return sample;
        }

        /// <summary>
        /// Replaces the stored row as a whole: the old row and its concentrations are deleted and
        /// the current object is inserted again in one transaction, so values removed from
        /// sample.Values also disappear from the database.
        /// </summary>
        public void Save(SampleConcentration sample)
        {
            Validations.NotEmptyGuid(sample.ID, "sample ID");
            Validations.NotEmptyGuid(sample.ConcentrationDataSetID, "dataset ID");

            ExecuteTransaction(context => {

                // The child ConcentrationData rows are deleted before their parent row, and the
                // insert then writes the parent before its children.
                SqlDelete(sample, context);
                SqlInsert(sample, context);

            });
        }


        /// <summary>
        /// Each sample is validated inside the transaction callback, so an invalid sample throws
        /// only after earlier samples in the same call have already been inserted within that
        /// transaction.
        /// </summary>
        public void Add(IEnumerable<SampleConcentration> samples)
        {
            ExecuteTransaction(context => {
                foreach (var sample in samples)
                {
                    Validations.NotEmptyGuid(sample.ID, "sample ID");
                    Validations.NotEmptyGuid(sample.ConcentrationDataSetID, "dataset ID");

                    SqlInsert(sample, context);
                }
            });
        }

        /// <summary>
        /// Makes toUpdate the active row for the sample on the assay in two steps inside one
        /// transaction. Deactivation runs first, so the row being activated is never caught by it.
        /// If toUpdate is already active, the first statement deactivates it and the second turns
        /// it back on.
        /// </summary>
        public void Activate(Guid assayID, Guid toUpdate, string sampleID)
        {
            ExecuteTransaction(context => {

                // TABLOCKX with HOLDLOCK takes an exclusive table lock that is held until the
                // transaction ends, so concurrent activations on this table run one after another
                // instead of interleaving.
                var actQuery = @"UPDATE SampleConcentration SET IsDeactivated = 1 WHERE SampleConcentrationID = (
                                            SELECT sc.SampleConcentrationID FROM SampleConcentration sc
                                                    WITH (TABLOCKX, HOLDLOCK)
                                                    JOIN ConcentrationDataSet ds 
                                                    ON sc.ConcentrationDataSetID = ds.ConcentrationDataSetID
                                                    WHERE sc.SampleID = @SampleID
                                                    AND ds.AssayID = @AssayID
                                                    AND sc.IsDeactivated = 0)";
                context.Connection.Execute(actQuery,
                                    new
                                    {
                                        SampleID = sampleID,
                                        AssayID = assayID,
                                    }, context.Transaction);

                // The sample and assay checks mean that an ID belonging to another sample or assay
                // matches nothing, and the statement then changes no rows.
                var updateQuery = @"UPDATE SampleConcentration SET IsDeactivated = 0 
                                            FROM SampleConcentration sc 
                                            WITH (TABLOCKX, HOLDLOCK)
                                            JOIN ConcentrationDataSet ds
                                            ON sc.ConcentrationDataSetID = ds.ConcentrationDataSetID                                             
                                            WHERE sc.SampleConcentrationID = @ID 
                                            AND sc.SampleID = @SampleID
                                            AND ds.AssayID = @AssayID ";

                context.Connection.Execute(updateQuery,
                                    new
                                    {
                                        AssayID = assayID,
                                        ID = toUpdate,
                                        SampleID = sampleID
                                    }, context.Transaction);
            });    
        }      

        /// <summary>
        /// Deactivates the row directly, with no assay or sample check and no replacement chosen as
        /// active.
        /// </summary>
        public void Deactivate(Guid id)
        {
            ExecuteTransaction(context => {

                context.Connection.Execute("UPDATE SampleConcentration SET IsDeactivated = 1 WHERE SampleConcentrationID = @ID",
                                            new { ID = id }, context.Transaction);
            });
        }

        /// <summary>
        /// Builds the filter from whichever arguments are set. SqlBuilder replaces the where
        /// placeholder with the clauses joined by AND, or with nothing when no filter is given. It
        /// then loads each sample's concentrations with one extra query per sample.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<SampleConcentration>
            SqlSelect(SqlConnection connection, Guid id, string sampleID, bool? isDeactivated)
        {
            var builder = new SqlBuilder();
            // SampleConcentrationID is aliased as ID so that Dapper maps it onto the model's ID
            // property.
            var template = builder.AddTemplate("SELECT SampleConcentrationID as ID, SampleID, Notes, ConcentrationDataSetID, IsDeactivated FROM SampleConcentration /**where**/");

            if (id != Guid.Empty)
            {
                builder.Where("SampleConcentrationID = @SampleConcentrationID", new { SampleConcentrationID = id });
            }

            if (sampleID != null)
            {
                builder.Where("SampleID = @SampleID", new { SampleID = sampleID });
            }

            if (isDeactivated.HasValue)
            {
                builder.Where("IsDeactivated = @IsDeactivated", new { IsDeactivated = isDeactivated });
            }

            // Dapper buffers results by default, so this is a materialized list, and
            // concentrations added in the loop below stay on the objects that are returned.
            var samples = connection.Query<SampleConcentration>(template.RawSql, template.Parameters);

            foreach (var sample in samples)
            {
                var conQuery = "SELECT Target, Concentration FROM dbo.ConcentrationData WHERE SampleConcentrationID = @SampleConcentrationID";
                var conParms = new { SampleConcentrationID = sample.ID };

                var values = connection.Query<ConcentrationData>(conQuery, conParms);
                foreach (var data in values)
                {
                    sample.AddConcentration(data);
                }
            }
            return samples;
        }

        /// <summary>
        /// Runs on the caller's transaction, so the two deletes commit or fail together with the
        /// inserts that follow in Save.
        /// </summary>
        private static void SqlDelete(SampleConcentration sample, TransactionContext context)
        {   
            context.Connection.Execute("DELETE FROM dbo.ConcentrationData WHERE SampleConcentrationID = @SampleConcentrationID",
               new { SampleConcentrationID = sample.ID }, context.Transaction);
            context.Connection.Execute("DELETE FROM dbo.SampleConcentration WHERE SampleConcentrationID = @SampleConcentrationID",
                new { SampleConcentrationID = sample.ID }, context.Transaction);
        }

        /// <summary>
        /// Writes the sample row first and then one ConcentrationData row per value, each on the
        /// given transaction; an empty Values collection inserts only the sample row.
        /// </summary>
        internal static void SqlInsert(SampleConcentration sample, TransactionContext context)
        {       
            const string queryTemplate =
                "INSERT INTO dbo.SampleConcentration (SampleConcentrationID, ConcentrationDataSetID, SampleID, IsDeactivated, Notes) VALUES (@SampleConcentrationID, @ConcentrationDataSetID, @SampleID, @IsDeactivated, @Notes)";

            context.Connection.Execute(queryTemplate,
                                       new
                                       {
                                           SampleConcentrationID = sample.ID,
                                           ConcentrationDataSetID = sample.ConcentrationDataSetID,
                                           SampleID = sample.SampleID,
                                           IsDeactivated = sample.IsDeactivated,
                                           Notes = sample.Notes
                                       }, context.Transaction);

            foreach (var data in sample.Values)
            {
                const string valueQuery = "INSERT INTO dbo.ConcentrationData (SampleConcentrationID, Target, Concentration) VALUES (@SampleConcentrationID, @Target, @Concentration)";
                context.Connection.Execute(valueQuery,
                                                new
                                                {
                                                    SampleConcentrationID = sample.ID,
                                                    Target = data.Target,
                                                    Concentration = data.Concentration,
                                                }, context.Transaction);
            }
        }
    }
}
