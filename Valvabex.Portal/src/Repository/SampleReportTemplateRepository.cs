/*
 * Persists sample report templates in two tables: one header row per template and one child row
 * per setting, linked by the template ID. Each public method runs its SQL through
 * ExecuteTransaction and hands the same connection and transaction to every command it issues.
 * Saving deletes any stored copy and then inserts the header and settings again. Loading reads all
 * header rows first, then queries the settings for each template and attaches them with
 * InternalAdd, so the stored ModifiedDate is kept.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Valvabex.Portal.Model;
using Valvabex.Generics;

namespace Valvabex.Portal.Repository
{
    public class SampleReportTemplateRepository : Repository
    {
        #region Public Methods
        /// <summary>
        /// Initializes a new instance of a SampleReportTemplateRepository
        /// </summary>
        /// <param name="context">The database connectivity information</param>
        public SampleReportTemplateRepository(DatabaseContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Saves the SampleReportTemplate, replacing any existing copy of it.
        /// </summary>
        /// <param name="sampleReportTemplate">The sampleReportTemplate to save</param>
        public void Save(SampleReportTemplate sampleReportTemplate)
        {
            Validations.NotNull(sampleReportTemplate, "Sample report template cannot be null");

            // The delete comes before the insert so that a template that is already stored is
            // replaced instead of being added a second time; for a template never saved, the
            // delete matches no rows.
            ExecuteTransaction((context) =>
            {
                //Delete existing
                SqlDeleteSampleReportTemplate(sampleReportTemplate, context);
                //Save it.
                SqlInsertSampleReportTemplate(sampleReportTemplate, context);
            });
        }

        /// <summary>
        /// Deletes the stored settings and header for this ID only; the object passed in is not
        /// changed, and an ID with no stored rows affects nothing.
        /// </summary>
        public void Remove(SampleReportTemplate sampleReportTemplate)
        {
            Validations.NotNull(sampleReportTemplate, "Sample report template cannot be null");
            ExecuteTransaction((context) =>
            {
                SqlDeleteSampleReportTemplate(sampleReportTemplate, context);
            });
        }

        public IEnumerable<SampleReportTemplate> GetAll()
        {
            // Set inside the callback, so it stays null unless ExecuteTransaction runs the lambda.
            IEnumerable<SampleReportTemplate> reports = null;
            //Run the commands
            ExecuteTransaction((context) =>
            {
                reports = SqlSelectSampleReportTemplates(context);
            });
            return reports;
        }
        #endregion

        #region Private Methods

        private void SqlInsertSampleReportTemplate(SampleReportTemplate sampleReportTemplate, TransactionContext context)
        {
            // ModifiedDate is written as the object holds it and is not refreshed by saving;
            // ExportType is stored as its integer value.
            SqlCommand command = new SqlCommand("INSERT INTO dbo.SampleReportTemplate (SampleReportTemplateID, Name, ModifiedDate, ExportType, ExportFolder) VALUES (@SampleReportTemplateID, @Name,@ModifiedDate,@ExportType,@ExportFolder)", context.Connection, context.Transaction);
            command.Parameters.AddWithValue("@SampleReportTemplateID", sampleReportTemplate.ID);
            command.Parameters.AddWithValue("@Name", sampleReportTemplate.Name);
            // Date drops any time part, although the model's own setters already keep only the
            // date.
            command.Parameters.AddWithValue("@ModifiedDate", sampleReportTemplate.ModifiedDate.Date);
            command.Parameters.AddWithValue("@ExportType", (int)sampleReportTemplate.ExportType);
            command.Parameters.AddWithValue("@ExportFolder", sampleReportTemplate.ExportFolder);
            command.ExecuteNonQuery();

            //Now add the varables
            foreach (var setting in sampleReportTemplate.Settings)
            {
                // Runs one insert per setting, so a template with no settings writes only its
                // header row, and a setting added twice is stored twice.
                SqlCommand addSettings = new SqlCommand("INSERT INTO dbo.SampleReportTemplateVariableType (SampleReportTemplateID, RunTypeID, SampleReportVariableTypeID) VALUES (@SampleReportTemplateID, @RunTypeID, @SampleReportVariableTypeID)", context.Connection, context.Transaction);
                addSettings.Parameters.AddWithValue("@SampleReportTemplateID", sampleReportTemplate.ID);
                addSettings.Parameters.AddWithValue("@RunTypeID", (int)setting.RunType);
                addSettings.Parameters.AddWithValue("@SampleReportVariableTypeID", (int)setting.VariantVariableType);
                addSettings.ExecuteNonQuery();
            }
        }

        private static void SqlDeleteSampleReportTemplate(SampleReportTemplate sampleReportTemplate, TransactionContext context)
        {
            // The settings rows are deleted before the header row whose ID they carry.
            SqlCommand delVarCommand = new SqlCommand("DELETE FROM dbo.SampleReportTemplateVariableType WHERE SampleReportTemplateID = @SampleReportTemplateID", context.Connection, context.Transaction);
            delVarCommand.Parameters.AddWithValue("@SampleReportTemplateID", sampleReportTemplate.ID);
            delVarCommand.ExecuteNonQuery();

            SqlCommand command = new SqlCommand("DELETE FROM SampleReportTemplate WHERE SampleReportTemplateID = @SampleReportTemplateID", context.Connection, context.Transaction);
            command.Parameters.AddWithValue("@SampleReportTemplateID", sampleReportTemplate.ID);
            command.ExecuteNonQuery();
        }

        private static IEnumerable<SampleReportTemplate> SqlSelectSampleReportTemplates(TransactionContext context)
        {
            List<SampleReportTemplate> sampleReportTemplates = new List<SampleReportTemplate>();

            SqlCommand command = new SqlCommand("SELECT SampleReportTemplateID, Name, ModifiedDate, ExportType, ExportFolder FROM dbo.SampleReportTemplate", context.Connection, context.Transaction);
            // The using block closes this reader before the settings queries run, because
            // SqlClient allows only one open reader per connection unless multiple active result
            // sets are enabled.
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The direct casts expect non-null columns; a NULL Name or ExportFolder comes
                    // back as DBNull and makes the cast throw.
                    var keyID = (System.Guid)reader["SampleReportTemplateID"];
                    var name = (string)reader["Name"];
                    var dateModified = (System.DateTime)reader["ModifiedDate"];
                    // The boxed column value is unboxed straight to the enum, which works only
                    // when the column holds the enum's underlying integer type.
                    var exportType = (ExportType)reader["ExportType"];
                    var folder = (string)reader["ExportFolder"];

                    // Uses the internal constructor so the stored ID and date are kept, where the
                    // public one would create a new ID and today's date.
                    var reportTemplate = new SampleReportTemplate(keyID, name, dateModified, exportType, folder);
                    sampleReportTemplates.Add(reportTemplate);
                }
            }
            //Pull down the setting for each template.
            foreach (var sampleReportTemplate in sampleReportTemplates)
            {
                // Runs one extra query per template, so loading 10 templates issues 11 queries in
                // total.
                SqlSelectVariableTypes(sampleReportTemplate, context);
            }

            return sampleReportTemplates;
        }

        private static void SqlSelectVariableTypes(SampleReportTemplate sampleReportTemplate, TransactionContext context)
        {
            SqlCommand cmd = new SqlCommand("SELECT RunTypeID,SampleReportVariableTypeID FROM dbo.SampleReportTemplateVariableType WHERE SampleReportTemplateID = @SampleReportTemplateID", context.Connection, context.Transaction);
            cmd.Parameters.AddWithValue("@SampleReportTemplateID", sampleReportTemplate.ID);
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var runType = (RunType)reader["RunTypeID"];
                    var varVariable = (VariantVariableType)reader["SampleReportVariableTypeID"];
                    // Uses InternalAdd instead of Add because Add would reset ModifiedDate to
                    // today for every setting that is loaded.
                    sampleReportTemplate.InternalAdd(new SampleReportSetting(runType, varVariable));
                }
            }
        }

        #endregion
    }
}
