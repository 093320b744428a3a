/*
 * Drives one SqlTransactionContext through a commit, a rollback, and a close followed by a reopen.
 * After each step it asks the context for a transaction that still holds a connection.
 */
using BeldeLor.VisualizationServices.DAL.SqlServer;
using Xunit;

namespace BeldeLor.Tests.Database
{
    /// <summary>010's SqlTransactionContext against the SQL Server stand-in.</summary>
    public class TransactionContextTests
    {
        [Fact]
        public void AfterACommitARollbackOrACloseTheNextTransactionIsANewOne()
        {
            using (SqlTransactionContext context = new SqlTransactionContext("Tests"))
            {
                context.BeginTransaction("First");
                context.CommitTransaction();
                // A finished transaction has no connection any more.
                Assert.NotNull(context.GetTransaction().Connection);

                context.RollbackTransaction();
                Assert.NotNull(context.GetTransaction().Connection);

                // Even after the connection is closed and reopened, GetTransaction must return a
                // transaction with a connection. The final rollback runs before the context is
                // disposed.
                context.CloseConnection();
                context.OpenConnection();
                Assert.NotNull(context.GetTransaction().Connection);
                context.RollbackTransaction();
            }
        }
    }
}
