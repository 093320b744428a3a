/*
 * Defines a unit of work that owns one database connection and at most one current transaction.
 */
using System.Data;

namespace BeldeLor.VisualizationServices.DAL
{
    public interface ITransactionContext
    {
        void CloseConnection();

        void BeginTransaction(string transactionName);

        void CommitTransaction();

        void RollbackTransaction();

        IDbConnection GetConnection();

        IDbTransaction GetTransaction();
    }
}
