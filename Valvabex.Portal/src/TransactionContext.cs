/*
 * Pairs a connection with its open transaction for repository commands.
 */
using Dapper;
using System.Data.SqlClient;

namespace Valvabex.Portal
{
    public class TransactionContext
    {
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
    }
}
