/*
 * Reads the schema change history and SQL Server version details through the base Repository's
 * ExecuteQuery, with Dapper mapping dbo.SchemaChange rows onto SchemaChange objects. GetAll orders
 * the changes by their combined Version, and GetPortalVersion takes the last one, which is the
 * highest.
 */
namespace Valvabex.Portal.Repository
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Dapper;

    public class SchemaChangeRepository : Repository
    {
        public SchemaChangeRepository(DatabaseContext context)
            : base(context)
        {
        }

        public IEnumerable<SchemaChange> GetAll()
        {
            IEnumerable<SchemaChange> items = null;
            ExecuteQuery(connection => items = SqlSelectSchemaChange(connection));
            // Orders numerically by major then minor, so 2.10 sorts after 2.9.
            return items.OrderBy(p => p.Version);
        }

        public void TestConnection()
        {
            // Opens and disposes a connection directly instead of going through ExecuteQuery, so a
            // failed Open throws straight to the caller.
            using (var connection = new SqlConnection(Context.ConnectionString))
            {
                connection.Open();
            }
        }

        public System.Version GetPortalVersion()
        {
            // Last() throws InvalidOperationException when the table has no rows.
            return GetAll().Last().Version;
        }

        public DataTable GetSqlServerVersion()
        {
            var result = new DataTable();
            ExecuteQuery(connection =>
                {
                    // SELECT @@VERSION returns one row with one text column, which Load copies
                    // into the table.
                    var cmd = new SqlCommand("SELECT @@VERSION", connection);
                    using (var reader = cmd.ExecuteReader())
                    {
                        result.Load(reader);
                    }
                });
            return result;
        }

        private static IEnumerable<SchemaChange> SqlSelectSchemaChange(SqlConnection connection)
        {
            return connection.Query<SchemaChange>(@"SELECT * FROM dbo.SchemaChange", connection);
        }
    }
}
