/*
 * Holds one SQL Server connection, built from the ConnectionString app setting, together with at
 * most one current transaction. The connection is opened on demand: BeginTransaction opens it when
 * it is closed, and GetTransaction begins a transaction named "Auto" when none is active, so
 * callers can simply ask for the transaction. CommitTransaction, RollbackTransaction and
 * CloseConnection each clear the stored transaction, so the next GetTransaction starts a fresh
 * one. Dispose closes and disposes the connection, while the finalizer touches no managed objects.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using log4net;
using BeldeLor.VisualizationServices.DAL;

namespace BeldeLor.VisualizationServices.DAL.SqlServer
{
    public class SqlTransactionContext : ITransactionContext, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// The logger is named by the constructor argument, so each caller can route this context's
        /// messages to its own log.
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// Set by Dispose so that the connection is closed and disposed only once, however often
        /// Dispose is called.
        /// </summary>
        private bool _disposed = false;
        private SqlConnection _connection;
        /// <summary>
        /// Null whenever no transaction is active; GetTransaction, CommitTransaction and
        /// RollbackTransaction all test it against null.
        /// </summary>
        private SqlTransaction _transaction;
        #endregion

        #region Constructors
        public SqlTransactionContext(string logger)
        {
            _log = LogManager.GetLogger(logger);
            // The connection is created here but not opened; it opens on OpenConnection or
            // BeginTransaction. A missing ConnectionString setting only shows up as an exception
            // when the connection is opened.
            _connection = new SqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
            _transaction = null;
        }
        #endregion

        #region Finalizer
        ~SqlTransactionContext()
        {
            // The managed connection may already be finalized; it is left to its own finalizer.
            Dispose(false);
        }
        #endregion

        #region ITransactionContext Members
        public void OpenConnection()
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // Calling this on an open connection does nothing; any other state goes on to Open.
            if (_connection.State == ConnectionState.Open) {
                return;
            }

            if (_log.IsDebugEnabled) {
                _log.Debug("Opening connection to database...");
            }

            // Opening connection
            try {
                _connection.Open();
            } catch (SqlException exc) {
                if (_log.IsErrorEnabled) {
                    _log.Error(exc.Message, exc);
                }

                throw exc;
            }

            if (_log.IsDebugEnabled) {
                _log.Debug("Connection to database opened successfully.");
            }
        }

        public void CloseConnection()
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }


            // Closing actual connection
            try {
                // Closing the connection ends its transaction, so _transaction is cleared and a
                // later GetTransaction starts a new one.
                _connection.Close();
                _transaction = null;
            } catch (SqlException exc) {
                if (_log.IsErrorEnabled) {
                    _log.Error(exc.Message, exc);
                }

                throw exc;
            }

            if (_log.IsDebugEnabled) {
                _log.Debug("Connection to database closed.");
            }
        }

        public void BeginTransaction(string transactionName)
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // Opening connection if it's closed yet
            if (_connection.State == ConnectionState.Closed) {
                // An already open connection is reused, so every transaction of this context runs
                // on the same connection.
                OpenConnection();
            }

            // Beginning new transaction
            try {
                // If a transaction is still pending on the connection, SqlConnection refuses to
                // start a second one and throws. The catch logs and rethrows it, leaving
                // _transaction unchanged.
                _transaction = _connection.BeginTransaction(transactionName);
            } catch (System.Exception exc) {
                if (_log.IsErrorEnabled) {
                    _log.Error(exc.Message, exc);
                }

                throw exc;
            }

            if (_log.IsInfoEnabled) {
                _log.Info("Transaction started: " + transactionName);
            }
        }

        public void CommitTransaction()
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // If transaction was not being used, do nothing
            if (_transaction == null) {
                // A second CommitTransaction in a row logs this warning instead of failing.
                if (_log.IsWarnEnabled) {
                    _log.Warn("Attempt to commit database transaction without beginning one.");
                }

                return;
            }

            // Committing current transaction
            try {
                // _transaction is reset after commit, so GetTransaction starts a new one.
                _transaction.Commit();
                // _transaction is cleared only when Commit succeeds; if Commit throws, the old
                // object stays stored and the exception is rethrown.
                _transaction = null;
            } catch (System.Exception exc) {
                if (_log.IsErrorEnabled) {
                    _log.Error(exc.Message, exc);
                }

                throw exc;
            }

            if (_log.IsDebugEnabled) {
                _log.Debug("Transaction committed.");
            }
        }

        public void RollbackTransaction()
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // If transaction was not being used, do nothing
            if (_transaction == null) {
                if (_log.IsWarnEnabled) {
                    _log.Warn("Attempt to commit database transaction without begining one.");
                }

                return;
            }

            // Rollbacking current transaction
            try {
                // As with commit, _transaction is cleared only after a successful Rollback, and a
                // missing transaction only logs a warning.
                _transaction.Rollback();
                _transaction = null;
            } catch (System.Exception exc) {
                if (_log.IsErrorEnabled) {
                    _log.Error(exc.Message, exc);
                }

                throw exc;
            }

            if (_log.IsWarnEnabled) {
                _log.Warn("Transaction rolled back.");
            }
        }

        /// <summary>
        /// Returns the connection in whatever state it is in; unlike GetTransaction, it never opens
        /// it.
        /// </summary>
        public IDbConnection GetConnection()
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            return _connection;
        }

        public IDbTransaction GetTransaction()
        {
            if (_log.IsDebugEnabled) {
                _log.Debug(MethodInfo.GetCurrentMethod().Name);
            }

            // If it's first call to transaction, start one
            if (_transaction == null) {
                // Implicit transactions get the name "Auto"; this call also opens the connection
                // if it is closed.
                BeginTransaction("Auto");
            }

            return _transaction;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);

            // Dispose has already released the connection, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed) {
                // Managed objects are touched only when called from Dispose; from the finalizer,
                // only the flag is set.
                if (disposing) {
                    // Closing database connection
                    _connection.Close();

                    // detroying the database connection
                    _connection.Dispose();
                }            
            }
            _disposed = true;
        }
        #endregion
    }
}
