/*
 * Adapts a SQL Server connection to IDbSystem. It creates commands and data adapters on the shared
 * connection and enlists them in the open transaction when there is one. SQL text is used as
 * given, without the rewriting the OLE DB variant performs. Begin, commit and rollback manage a
 * single transaction stored in a field under a lock on the instance, and clear it after commit or
 * rollback so a later begin starts afresh.
 */
namespace Ralrarix.Database
{
    using System;
    using System.Data.Common;
    using System.Data.SqlClient;

    public class SqlDbSystem : IDbSystem, ITransaction
    {
        private SqlConnection connection;
        /// <summary>
        /// Null when no transaction is open.
        /// </summary>
        private SqlTransaction transaction;

        public SqlDbSystem(SqlConnection connection)
        {
            this.connection = connection;
        }

        public bool PrepareCommand(string sql, out DbCommand command)
        {
            lock (this)
            {
                // The command is enlisted in the open transaction, if there is one.
                command = new SqlCommand(sql, this.connection);
                if (this.transaction != null)
                {
                    command.Transaction = this.transaction;
                }
                return true;
            }
        }

        /// <summary>
        /// Builds an adapter and a command builder, then sets the insert, update and delete
        /// commands from the builder. Any exception on the way is caught and the method still
        /// returns true, leaving whatever commands were set before the failure.
        /// </summary>
        public bool PrepareAdapter(string sql, out DataAdapter adapter, out DbCommandBuilder commandBuilder)
        {
            lock (this)
            {
                adapter = new SqlDataAdapter(sql, this.connection);
                commandBuilder = new SqlCommandBuilder((SqlDataAdapter) adapter);
                try
                {
                    // When a transaction is open, the select command is recreated with it before
                    // the builder supplies the other commands.
                    if (this.transaction != null)
                    {
                        ((SqlDataAdapter) adapter).SelectCommand = new SqlCommand(sql, this.connection, this.transaction);
                        ((SqlDataAdapter) adapter).InsertCommand = new SqlCommand(sql, this.connection, this.transaction);
                        ((SqlDataAdapter) adapter).UpdateCommand = new SqlCommand(sql, this.connection, this.transaction);
                        ((SqlDataAdapter) adapter).DeleteCommand = new SqlCommand(sql, this.connection, this.transaction);
                        ((SqlDataAdapter) adapter).InsertCommand = (SqlCommand) commandBuilder.GetInsertCommand();
                        ((SqlDataAdapter) adapter).UpdateCommand = (SqlCommand) commandBuilder.GetUpdateCommand();
                        ((SqlDataAdapter) adapter).DeleteCommand = (SqlCommand) commandBuilder.GetDeleteCommand();
                    }
                    else
                    {
                        ((SqlDataAdapter) adapter).InsertCommand = (SqlCommand) commandBuilder.GetInsertCommand();
                        ((SqlDataAdapter) adapter).UpdateCommand = (SqlCommand) commandBuilder.GetUpdateCommand();
                        ((SqlDataAdapter) adapter).DeleteCommand = (SqlCommand) commandBuilder.GetDeleteCommand();
                    }
                }
                catch (Exception)
                {
                }
                return true;
            }
        }

        /// <summary>
        /// The name is passed to SQL Server when the transaction starts; a second begin while one
        /// is open does nothing.
        /// </summary>
        public void BeginTransaction(string transactionName)
        {
            lock (this)
            {
                if (this.transaction == null)
                {
                    this.transaction = this.connection.BeginTransaction(transactionName);
                }
            }
        }

        public void CommitTransaction(string transactionName)
        {
            lock (this)
            {
                if (this.transaction != null)
                {
                    this.transaction.Commit();
                    this.transaction = null;
                }
            }
        }

        /// <summary>
        /// Rollback(transactionName) rolls back to the named transaction or savepoint, so the name
        /// given here should be the one passed to BeginTransaction.
        /// </summary>
        public void RollbackTransaction(string transactionName)
        {
            lock (this)
            {
                if (this.transaction != null)
                {
                    this.transaction.Rollback(transactionName);
                    this.transaction = null;
                }
            }
        }
    }
}
