/*
 * Base class for the repositories. Each call opens its own connection from the context's
 * connection string, hands it to a callback and disposes it, and any exception is wrapped in a
 * RepositoryException whose message starts with "Database Error:". ExecuteTransaction adds a
 * transaction that commits only when the callback returns normally.
 */
using System;
using System.Data.SqlClient;

namespace Valvabex.Portal.Repository
{
    public abstract class Repository
    {
        protected Repository(DatabaseContext context)
        {
            Validations.NotNull(context, "Database context cannot be null");
            Context = context;
        }

        protected DatabaseContext Context { get; set; }

        protected void ExecuteTransaction(Action<TransactionContext> executeSqlCommandsCallback)
        {
            try
            {
                using (var connection = new SqlConnection(Context.ConnectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        var trxContext = new TransactionContext { Connection = connection, Transaction = transaction };
                        // If the callback throws, Commit is skipped and disposing the transaction
                        // rolls back everything it ran.
                        executeSqlCommandsCallback.Invoke(trxContext);
                        transaction.Commit();
                    }
                }
            }
            catch(Exception e)
            {
                throw new RepositoryException($"Database Error: {e.Message}", e);
            }
        }

        protected void ExecuteQuery(Action<SqlConnection> executeSqlCommandsCallback)
        {
            try
            {
                using (var connection = new SqlConnection(Context.ConnectionString))
                {
                    connection.Open();
                    // No transaction is opened here, so each statement stands alone; results must
                    // be read into captured variables inside the callback, because the connection
                    // is closed as soon as it returns.
                    executeSqlCommandsCallback.Invoke(connection);
                }
            } catch (Exception e)
            {
                throw new RepositoryException($"Database Error: {e.Message}", e);
            }
        }
    }
}
